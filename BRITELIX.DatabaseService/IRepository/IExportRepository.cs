using ErrorOr;

using BRITELIX.Entities;
using BRITELIX.Entities.Dtos.Resources;

namespace BRITELIX.DatabaseService.IRepository
{
    /// <summary>
    /// Represents a repository for managing exports.
    /// </summary>
    public interface IExportRepository
    {
        /// <summary>
        /// Creates a new export.
        /// </summary>
        /// <param name="exportEntity">The export entity to create.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task<ErrorOr<AutoExport>> CreateExport(AutoExport exportEntity, CancellationToken cancellationToken);


        /// <summary>
        /// Deletes an export.
        /// </summary>
        /// <param name="autoExportEntity">The export entity to delete.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task<ErrorOr<bool>> DeleteExport(AutoExport autoExportEntity, CancellationToken cancellationToken);

        /// <summary>
        /// Fetches an export.
        /// </summary>
        /// <param name="protocolId">The ID of the protocol.</param>
        /// <param name="exportId">The ID of the export.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the fetched export.</returns>
        Task<ErrorOr<AutoExport>> FetchExport(Guid protocolId, Guid exportId, CancellationToken cancellationToken);
    }
}
