using ErrorOr;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.BusinessLogic.IWebBridge
{
    /// <summary>
    /// Represents a web bridge application interface specific
    /// for language enquiries.
    /// </summary>
    public interface ILanguageWebBridge
    {
        /// <summary>
        /// Gets the currently configured system / display language.
        /// </summary>
        Task<ErrorOr<string>> GetLanguage(CancellationToken cancellationToken);

        /// <summary>
        /// Sets the system wide display language.
        /// </summary>
        Task<ErrorOr<bool>> SetLanguage(string lang, CancellationToken cancellationToken);
    }
}
