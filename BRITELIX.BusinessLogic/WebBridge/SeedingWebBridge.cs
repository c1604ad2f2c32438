/*
 * Runs the repository's seeding steps chosen by caller flags, in a fixed order: mirrors, optical
 * filters, plate types, then protocols. Each step is awaited before the next starts, so a step can
 * rely on data written by the earlier ones.
 */
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.DatabaseService.IRepository;

namespace BRITELIX.BusinessLogic.WebBridge
{
    public class SeedingWebBridge : ISeedingWebBridge
    {
        private readonly ISeedingRepository _seedingRepository;
        public SeedingWebBridge(ISeedingRepository seedingRepository)
        {
            _seedingRepository = seedingRepository;
        }

        public async Task<bool> SeedData(bool seedMirrorData, bool seedOpticalFilterData, bool seedPlateTypesData, bool seedProtocolData)
        {

            if (seedMirrorData)
            {
                await _seedingRepository.SeedMirrorData();
            }

            if (seedOpticalFilterData)
            {
                await _seedingRepository.SeedOpticalFilterData();
            }

            if (seedPlateTypesData)
            {
                await _seedingRepository.SeedPlateTypesData();
            }

            if (seedProtocolData)
            {
                await _seedingRepository.SeedProtocolData();
            }

            // True comes back whichever flags were set. A failing step throws out of this method,
            // so the steps after it do not run.
            return true;
        }
    }
}
