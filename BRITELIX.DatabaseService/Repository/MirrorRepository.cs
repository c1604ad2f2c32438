/*
 * Reads every mirror row from the protocol context, without filtering or paging, and returns the
 * list wrapped in ErrorOr.
 */
using ErrorOr;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos.Resources;
using Microsoft.EntityFrameworkCore;

namespace BRITELIX.DatabaseService.Repository
{
    public class MirrorRepository : IMirrorRepository
    {
        private readonly ProtocolDBContext _context;
        public MirrorRepository(ProtocolDBContext context)
        {
            _context = context;
        }

        public async Task<ErrorOr<List<BRITELIX.Entities.Mirror>>> GetAllMirrors(CancellationToken cancellationToken)
        {
            // The list converts implicitly to ErrorOr. An empty table yields an empty list, not
            // the not-found error.
            ErrorOr<List<BRITELIX.Entities.Mirror>> mirrors = await _context.mirror.ToListAsync(cancellationToken);
            if (mirrors.Value == null)
                {
                    return Errors.Common.NotFound(
                    code: (ValidationErrorMessage.MIRROR_NOTFOUND_CODE),
                    description: (ValidationErrorMessage.MIRROR_NOTFOUND)
                    );
                }
            return mirrors;
        }
    }
}
