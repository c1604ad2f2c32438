/*
 * Declares four async operations that seed mirror, optical filter, plate type and protocol data,
 * each returning a bool.
 */
namespace BRITELIX.DatabaseService.IRepository
{
    public interface ISeedingRepository
    {
        Task<bool> SeedMirrorData();
        Task<bool> SeedOpticalFilterData();
        Task<bool> SeedPlateTypesData();
        Task<bool> SeedProtocolData();
    }
}
