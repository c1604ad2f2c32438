/*
 * Declares a seeding call with one flag per data set, returning a plain bool.
 */
using System.Threading.Tasks;

namespace BRITELIX.BusinessLogic.IWebBridge;

public interface ISeedingWebBridge
{
    Task<bool> SeedData(bool seedMirrorData,
        bool seedOpticalFilterData, bool seedPlateTypesData,
        bool seedProtocolData);
}
