/*
 * Creates, deletes and fetches single auto-export rows scoped to a protocol, returning ErrorOr
 * results built from the shared error codes.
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
    public class ExportRepository : BaseRepository, IExportRepository
    {
        private readonly ProtocolDBContext _context;
        public ExportRepository(ProtocolDBContext context) : base(context) { _context = context; }

        public async Task<ErrorOr<BRITELIX.Entities.AutoExport>> CreateExport(AutoExport exportEntity, CancellationToken cancellationToken)
        {
            var autoExportResults = (ErrorOr<AutoExport>)exportEntity;
            // A missing filename is rejected before any database work and is returned as a
            // not-found error with the filename codes.
            if (exportEntity.Filename == null)
                return Errors.Common.NotFound(
                    code: (ValidationErrorMessage.AUTO_EXPORT_FILE_NAME_CODE),
                    description: (ValidationErrorMessage.AUTO_EXPORT_FILE_NAME)
                    );
            await _context.auto_export.AddAsync(exportEntity, cancellationToken);
            // Zero written rows count as a server failure. Otherwise the tracked entity, now
            // carrying any generated key, is returned.
            if (await _context.SaveChangesAsync(cancellationToken) == 0)
            {
                return Errors.Common.Failure(
                code: (ValidationErrorMessage.INTERNAL_SERVER_500_CODE),
                description: (ValidationErrorMessage.INTERNAL_SERVER_500_ERROR));
            }
            return autoExportResults;
        }

        public async Task<ErrorOr<bool>> DeleteExport(AutoExport autoExportEntity, CancellationToken cancellationToken)
        {
            _context.auto_export.Remove(autoExportEntity);
            var result = await _context.SaveChangesAsync(cancellationToken);
            // When no row is deleted the result is a 500 failure, so a successful result always
            // carries true.
            if (result == 0)
            {
                return Errors.Common.Failure(
                    code: (ValidationErrorMessage.INTERNAL_SERVER_500_CODE),
                    description: (ValidationErrorMessage.INTERNAL_SERVER_500_ERROR)
                    );
            }
            return (result > 0);
        }

        public async Task<ErrorOr<AutoExport>> FetchExport(Guid protocolId, Guid exportId, CancellationToken cancellationToken)
        {
            // Both the export id and its protocol id must match. A miss returns a not-found error
            // that uses the filename error codes.
            var autoexport = await _context.auto_export
                .Where(aE => aE.Id == exportId && aE.ProtocolId == protocolId)
                .FirstOrDefaultAsync(cancellationToken);
            if (autoexport == null)
            {
                return Errors.Common.NotFound(
                    code: (ValidationErrorMessage.AUTO_EXPORT_FILE_NAME_CODE),
                    description: (ValidationErrorMessage.AUTO_EXPORT_FILE_NAME)
                    );
            }
            return autoexport;
        }
    }
}
