using ErrorOr;

using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;

namespace BRITELIX.DatabaseService.IRepository
{
    /// <summary>
    /// Represents a repository for storing and retrieving operation results.
    /// </summary>
    public interface IOperationResultRepository
    {
        /// <summary>
        /// Saves the result of an operation.
        /// </summary>
        /// <param name="operationResult">The operation result to save.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a boolean indicating whether the operation was successful.</returns>
        Task<ErrorOr<bool>> SavePlateResult(OperationResults operationResult, CancellationToken cancellationToken);

        /// <summary>
        /// Saves the well result for a given screen and operation.
        /// </summary>
        /// <param name="operationResults">The operation results.</param>
        /// <param name="operationsByScreenId">The dictionary containing operation IDs as keys and corresponding operations as values.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if the well result was successfully saved; otherwise, false.</returns>
        Task<ErrorOr<bool>> SaveWellResult(List<WellMeasurement> operationResults, Dictionary<int, List<OperationDto>> operationsByScreenId, CancellationToken cancellationToken);

        /// <summary>
        /// Fetches the measurements of multiple wells based on the provided well IDs.
        /// </summary>
        /// <param name="screenId">The ID of the screen for which the measurements are fetched.</param>
        /// <param name="operationIds">A list of well operation IDs for which to fetch the results.</param>
        /// <param name="iteration">The iteration number considering the iteration for which the results has to be fetched. If null, results of all iterations</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of well results.</returns>
        Task<ErrorOr<List<WellMeasurement>>> FetchMultipleMeasurement(int screenId, List<int> operationIds, int? iteration, CancellationToken cancellationToken);

        /// <summary>
        /// Updates the exclusion status of existing well measurements in the database.
        /// </summary>
        /// <param name="wellMeasurementIds">The IDs of the well measurements to be updated.</param>
        /// <param name="isExcluded">The exclusion status to apply.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
        /// <returns>True if the update is successful; otherwise, false.</returns>
        Task<ErrorOr<bool>> UpdateWellMeasurementsExclusion(List<int> wellMeasurementIds, bool isExcluded, CancellationToken cancellationToken);

        /// <summary>
        /// Synchronizes all well measurements for a screen with the new latest protocol operation IDs.
        /// </summary>
        /// <param name="screenId">The screen ID whose measurements need synchronization.</param>
        /// <param name="operationIdMappings">Dictionary mapping existing operation IDs to new operation IDs.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>True if synchronization was successful.</returns>
        Task<ErrorOr<bool>> SyncWellMeasurementsWithOperations(int screenId, Dictionary<int, int> operationIdMappings, CancellationToken cancellationToken);

        /// <summary>
        /// Fetches the screen data of multiple wells based on the provided screen IDs.
        /// </summary>
        /// <param name="screenIds">A list of screen IDs for which data is to be fetched.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation. 
        /// made up of the list of Screen objects containing the well measurements, operations, and the protocol.</returns>
        Task<ErrorOr<List<Screen>>> FetchScreenDataAsync(List<int> screenIds, CancellationToken cancellationToken);
    }
}
