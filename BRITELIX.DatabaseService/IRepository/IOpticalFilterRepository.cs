using ErrorOr;

using BRITELIX.Entities;
using BRITELIX.Entities.Dtos.Resources;
using System.Security.Cryptography;

namespace BRITELIX.DatabaseService.IRepository
{
    /// <summary>
    /// Represents an interface for accessing optical filter data in the repository.
    /// </summary>
    public interface IOpticalFilterRepository
    {
        /// <summary>
        /// Retrieves all optical filters from the repository.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the list of optical filters.</returns>
        Task<ErrorOr<List<OpticalFilter>>> GetAllOpticalFilters(CancellationToken cancellationToken);
    }
}
