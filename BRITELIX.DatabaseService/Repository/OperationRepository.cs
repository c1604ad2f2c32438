/*
 * Inserts, deletes and fetches operation rows by integer id, and upserts through the base class's
 * UpdateAsync. Results are wrapped in ErrorOr with the shared error codes.
 */
using ErrorOr;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos.Resources;
using Microsoft.EntityFrameworkCore;

namespace BRITELIX.DatabaseService.Repository
{
    public class OperationRepository : BaseRepository, IOperationRepository
    {
        private readonly ProtocolDBContext _context;
        
        public OperationRepository(ProtocolDBContext context) : base(context) { _context = context; }
        public async Task<ErrorOr<Operation>> SaveOperation(Operation operation, CancellationToken cancellationToken)
        {
            var operationResult = (ErrorOr<Operation>)operation;
            // AddAsync marks the operation as new, so this method only inserts; changing an
            // existing row goes through UpdateAssociation.
            await _context.operation.AddAsync(operation);
            if (await _context.SaveChangesAsync(cancellationToken) == 0)
            {
                return Errors.Common.Failure(
                code: (ValidationErrorMessage.INTERNAL_SERVER_500_CODE),
                description: (ValidationErrorMessage.INTERNAL_SERVER_500_ERROR));
            }
            return operationResult;
        }

        public async Task<ErrorOr<bool>> DeleteOperation(Operation operation, CancellationToken cancellationToken)
        {
            _context.operation.Remove(operation);
            var deletionResult = await _context.SaveChangesAsync(cancellationToken);
            // When no row is deleted the result is a 500 failure, so a successful result always
            // carries true.
            if (deletionResult == 0)
            {
                return Errors.Common.Failure(
                    code: (ValidationErrorMessage.INTERNAL_SERVER_500_CODE),
                    description: (ValidationErrorMessage.INTERNAL_SERVER_500_ERROR)
                    );
            }
            return (deletionResult > 0);
        }

        public async Task<ErrorOr<bool>> UpdateAssociation(Operation operation, CancellationToken cancellationToken)
        {
            // Id is the single key value passed to FindAsync. An existing operation has its values
            // overwritten, otherwise the operation is inserted, and a null operation gives false.
            // The bool converts implicitly to ErrorOr.
            return await UpdateAsync(operation, operation?.Id);
        }

        public async Task<ErrorOr<Operation>> FetchOperation(int operationId, CancellationToken cancellationToken)
        {
            // Returns the first operation with this id, or the not-found error when there is none.
            var operationResult = await _context.operation
                .Where(o => o.Id == operationId)
                .FirstOrDefaultAsync(cancellationToken);

            if (operationResult == null)
            {
                return Errors.Common.NotFound(
                    code: (ValidationErrorMessage.OPERATION_NOTFOUND_CODE),
                    description: (ValidationErrorMessage.OPERATION_NOTFOUND)
                    );
            }
            return operationResult;
        }
    }
}
