/*
 * Looks up a single plate map by its Guid key, loading its plate type and defined sample groups
 * with it, and returns either the entity or a not-found error through ErrorOr.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos.Resources;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.DatabaseService.Repository;

public class PlateMapRepository : BaseRepository, IPlateMapRepository
{
    #region Private Properties

    private readonly ProtocolDBContext _context;

    #endregion Private Properties

    #region Constructor

    public PlateMapRepository(ProtocolDBContext context) : base(context)
    {
        _context = context;
    }

    #endregion Constructor

    public async Task<ErrorOr<PlateMap>> FetchPlateMapByGuid(Guid plateMapGuid, CancellationToken cancellationToken)
    {
        // AsNoTracking leaves the returned plate map and its included navigations untracked, so
        // changes made to them are not written by a later SaveChanges on this context.
        var plateMap = await _context.plate_map
            .AsQueryable()
            .Include(i => i.PlateType)
            .Include(i => i.DefinedSampleGroups)
            .AsNoTracking()
            .FirstOrDefaultAsync(i => i.Id == plateMapGuid, cancellationToken);

        // FirstOrDefaultAsync yields null when no row matches the Guid, which becomes the
        // not-found error; otherwise the entity converts implicitly into the ErrorOr value.
        return plateMap is null
            ? Errors.Common.NotFound(ValidationErrorMessage.PLATEMAP_NOTFOUND_CODE, ValidationErrorMessage.PLATEMAP_NOTFOUND)
            : plateMap;
    }
}
