/*
 * Contract for services exposing a settable flag that marks them disabled.
 */
namespace BRITELIX.Utilities.Interface
{
    interface IService
    {
        public bool IsDisabled { get; set; }
    }
}
