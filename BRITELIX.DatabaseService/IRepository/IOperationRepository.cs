using ErrorOr;

using BRITELIX.Entities;
using BRITELIX.Entities.Dtos.Resources;

namespace BRITELIX.DatabaseService.IRepository
{
    /// <summary>
    /// Represents the operation repository interface.
    /// </summary>
    public interface IOperationRepository
    {
        /// <summary>
        /// Saves an operation to the database.
        /// </summary>
        /// <param name="operation">The operation to save.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The saved operation.</returns>
        Task<ErrorOr<Operation>> SaveOperation(Operation operation, CancellationToken cancellationToken);

        /// <summary>
        /// Updates the association of an operation in the database.
        /// </summary>
        /// <param name="operation">The operation to update.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if the association was successfully updated; otherwise, false.</returns>
        Task<ErrorOr<bool>> UpdateAssociation(Operation operation, CancellationToken cancellationToken);

        /// <summary>
        /// Fetches an operation from the database based on its ID.
        /// </summary>
        /// <param name="operationId">The ID of the operation to fetch.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The fetched operation.</returns>
        Task<ErrorOr<Operation>> FetchOperation(int operationId, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes an operation from the database.
        /// </summary>
        /// <param name="operation">The operation to delete.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if the operation was successfully deleted; otherwise, false.</returns>
        Task<ErrorOr<bool>> DeleteOperation(Operation operation, CancellationToken cancellationToken);
    }
}
