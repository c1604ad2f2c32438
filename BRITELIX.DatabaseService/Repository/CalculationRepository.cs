/*
 * Stores, deletes and looks up single calculation rows, and replaces the whole set for a protocol
 * version through the base class's DeleteAndInsertAsync. Results are wrapped in ErrorOr, and
 * failures map to the shared error codes.
 */
using ErrorOr;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.DBMigrationContext;
using Microsoft.EntityFrameworkCore;

namespace BRITELIX.DatabaseService.Repository
{
    public class CalculationRepository : BaseRepository, ICalculationRepository
    {
        private readonly ProtocolDBContext _context;
        public CalculationRepository(ProtocolDBContext context) : base(context) { _context = context; }
        /// <summary>
        /// Update attaches the calculation as modified, or as added when its generated key is
        /// unset. Zero saved rows become a 500 failure; otherwise the same instance is returned
        /// with any store-generated values filled in.
        /// </summary>
        public async Task<ErrorOr<BRITELIX.Entities.Calculation>> SaveCalculation(Calculation calculation, CancellationToken cancellationToken)
        {
            var calculationResult = (ErrorOr<BRITELIX.Entities.Calculation>)calculation;
            _context.calculation.Update(calculation);
            if (await _context.SaveChangesAsync(cancellationToken) == 0)
            {
                return Errors.Common.Failure(
                code: (ValidationErrorMessage.INTERNAL_SERVER_500_CODE),
                description: (ValidationErrorMessage.INTERNAL_SERVER_500_ERROR));
            }
            return calculationResult;
        }

        /// <summary>
        /// Remove marks the row for deletion, and the result is true when SaveChangesAsync removed
        /// at least one row.
        /// </summary>
        public async Task<ErrorOr<bool>> DeleteCalculation(Calculation calculation, CancellationToken cancellationToken)
        {
            _context.calculation.Remove(calculation);
            var deletionResult = await _context.SaveChangesAsync(cancellationToken);
            if (deletionResult < 0)
            {
                return Errors.Common.NotFound(
                    code: (ValidationErrorMessage.CALCULATION_NOTFOUND_CODE),
                    description: (ValidationErrorMessage.CALCULATION_NOTFOUND)
                    );
            }
            return (deletionResult > 0);
        }

        public async Task<ErrorOr<Calculation>> FetchCalculation(Guid calculationId, Guid protocolId, CancellationToken cancellationToken)
        {
            // Matching on both ids keeps a calculation from being fetched under another protocol.
            // When nothing matches, the not-found error is returned.
            var calculationResult = await _context.calculation
                                        .Where(calc => calc.Id == calculationId && calc.ProtocolId == protocolId)
                                        .FirstOrDefaultAsync();
            if (calculationResult != null)
            {
                return calculationResult;
            }
            return Errors.Common.NotFound(
                code: (ValidationErrorMessage.CALCULATION_NOTFOUND_CODE),
                description: (ValidationErrorMessage.CALCULATION_NOTFOUND)
                );
        }

        public async Task<ErrorOr<bool>> ReConfigureCalculations(Guid protocolId, Guid protocolVersion, List<Calculation> calculations, CancellationToken cancellationToken)
        {
            // Every calculation of this protocol and version is deleted and the given list is
            // inserted in one transaction; for example, three old rows can be replaced by two new
            // ones.
            return await DeleteAndInsertAsync(calc => calc.ProtocolId == protocolId && calc.ProtocolVersion == protocolVersion, calculations);
        }
    }
}
