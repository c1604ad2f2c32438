using BRITELIX.Entities;
using ErrorOr;

namespace BRITELIX.DatabaseService.IRepository
{
    /// <summary>
    /// Represents a repository for managing calculations.
    /// </summary>
    public interface ICalculationRepository
    {
        /// <summary>
        /// Saves a calculation to the repository.
        /// </summary>
        /// <param name="calculation">The calculation to save.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The saved calculation.</returns>
        Task<ErrorOr<Calculation>> SaveCalculation(Calculation calculation, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes a calculation from the repository.
        /// </summary>
        /// <param name="calculation">The calculation to delete.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if the calculation was successfully deleted; otherwise, false.</returns>
        Task<ErrorOr<bool>> DeleteCalculation(Calculation calculation, CancellationToken cancellationToken);

        /// <summary>
        /// Fetches a calculation from the repository by its ID.
        /// </summary>
        /// <param name="calculationId">The id of the calculation to fetch.</param>
        /// <param name="protocolId">guid id of the protocol associated with the calculation</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The fetched calculation.</returns>
        Task<ErrorOr<Calculation>> FetchCalculation(Guid calculationId, Guid protocolId, CancellationToken cancellationToken);

        /// <summary>
        /// Applies the given list of calculations to one protocol, identified by protocolId and
        /// protocolVersion. Both are Guids, so swapped arguments still compile; keep the order
        /// protocol, then version. The result holds either a success flag or the errors, so callers
        /// must check IsError before reading the value.
        /// </summary>
        Task<ErrorOr<bool>> ReConfigureCalculations(Guid protocolId, Guid protocolVersion, List<Calculation> calculations, CancellationToken cancellationToken);
    }
}
