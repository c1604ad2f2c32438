using ErrorOr;

using BRITELIX.Entities;
using BRITELIX.Entities.Dtos.Resources;

namespace BRITELIX.DatabaseService.IRepository
{
    /// <summary>
    /// Interface for the repository that manages mirror entities.
    /// </summary>
    public interface IMirrorRepository
    {
        /// <summary>
        /// Retrieves all mirrors from the repository.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation. 
        ///          The task result contains the list of all mirrors.</returns>
        Task<ErrorOr<List<Mirror>>> GetAllMirrors(CancellationToken cancellationToken);
    }
}
