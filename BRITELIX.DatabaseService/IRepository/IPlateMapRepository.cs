using ErrorOr;

using BRITELIX.Entities;
using BRITELIX.Entities.Dtos.Resources;

namespace BRITELIX.DatabaseService.IRepository
{
    /// <summary>
    /// Represents the interface for the PlateMap repository.
    /// </summary>
    public interface IPlateMapRepository
    {
        /// <summary>
        /// Fetches a PlateMap from the repository by its GUID.
        /// </summary>
        /// <param name="plateMapGuid">The GUID of the PlateMap to fetch.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The fetched PlateMap.</returns>
        Task<ErrorOr<PlateMap>> FetchPlateMapByGuid(Guid plateMapGuid, CancellationToken cancellationToken);
    }
}
