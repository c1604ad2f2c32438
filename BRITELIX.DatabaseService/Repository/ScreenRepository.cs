/*
 * Stores, reads, lists, deletes and re-versions screen records through an Entity Framework Core
 * context, with outcomes wrapped in ErrorOr results. Listing runs in stages: a base query, then
 * predicates built from the request's filters, then a projection into ScreenResultList, then an
 * optional sort and pagination. Protocol sync and the mark-as-modified method load tracked
 * entities, change them in memory, and commit with a single SaveChangesAsync call. Delete bypasses
 * the change tracker with set-based ExecuteDeleteAsync calls.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Pagination;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Extensions;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.Entities.Interfaces;
using BRITELIX.DatabaseService.IRepository;
using System.Linq.Expressions;

namespace BRITELIX.DatabaseService.Repository
{
    /// <summary>
    /// Implements IScreenRepository and shares the context with BaseRepository, which handles
    /// generic updates.
    /// </summary>
    public class ScreenRepository : BaseRepository, IScreenRepository
    {
        private readonly ProtocolDBContext _context;
        private readonly IUserResolverService _userResolverService;
        private readonly IOperationResultRepository _operationResultRepository;

        public ScreenRepository(ProtocolDBContext context, 
            IUserResolverService userResolverService, 
            IOperationResultRepository operationResultRepository) : base(context) 
        {
            _context = context;
            _userResolverService = userResolverService;
            _operationResultRepository = operationResultRepository;
        }

        #region Save / Update
        /// <summary>
        /// Null input returns a NotFound error instead of throwing. If the save writes zero rows,
        /// the method returns a Failure that carries INVALID_DATA.
        /// </summary>
        public async Task<ErrorOr<Screen>> SaveScreen(Screen screen, CancellationToken cancellationToken)
        {
            if (screen == null) return Error.NotFound();

            // Clearing the navigation leaves ProtocolId as the only link, so AddAsync doesn't
            // start tracking an attached Protocol graph as new rows.
            screen.Protocol = null;

            var returnResult = await _context.screen.AddAsync(screen, cancellationToken);

            var count = await _context.SaveChangesAsync(cancellationToken);
            if (count == 0) return Errors.Common.Failure(
                code: ValidationErrorMessage.INVALID_DATA,
                description: ValidationErrorMessage.INVALID_DATA
            );

            // Entity is the tracked instance added above, read after SaveChangesAsync has run.
            return returnResult.Entity;
        }
        #endregion

        #region FetchSingle
        /// <summary>
        /// Projects into a fresh Screen, so Protocol stays unset. WellMeasurements is filled only
        /// when includeResults is true and is an empty list otherwise.
        /// </summary>
        public async Task<ErrorOr<Screen>> FetchScreen(int screenId, bool includeResults, CancellationToken cancellationToken)
        {
            var screen = await _context.screen
                .Include(s => s.User)
                .AsQueryable()
                .Where(s => s.Id == screenId)
                .Select(s => new Screen()
                {
                    Id = s.Id,
                    CanContinue = s.CanContinue,
                    StartedAt = s.StartedAt,
                    StackerStartAt = s.StackerStartAt,
                    EndedAt = s.EndedAt,
                    DeviceSerialNumber = s.DeviceSerialNumber,
                    StartTimes = s.StartTimes,
                    Name = s.Name,
                    Comments = s.Comments,
                    CreatedBy = s.CreatedBy,
                    ProtocolId = s.ProtocolId,
                    ProtocolVersion = s.ProtocolVersion,
                    ScreenState = s.ScreenState, 
                    LastStep = s.LastStep,
                    WellMeasurements = includeResults == true ? s.WellMeasurements : new List<WellMeasurement>(),
                    User = s.User
                }).FirstOrDefaultAsync(cancellationToken);

            // A missing id gives NotFound with the SCREEN_NOTFOUND code and description.
            return screen is not null ? screen : Errors.Common.NotFound(
                code: ValidationErrorMessage.SCREEN_NOTFOUND_CODE,
                description: ValidationErrorMessage.SCREEN_NOTFOUND
            );
        }
        #endregion

        #region ListFetch
        public async Task<ErrorOr<PaginatedListDto<ScreenResultList>>> FetchScreenList(FetchListQuery screenListQuery, CancellationToken cancellationToken)
        {
            // The filtered includes order operations and their children by Ordinal.
            var screenResultListQuery = _context.screen
                .Include(s => s.Protocol)
                .ThenInclude(p => p.Operations.OrderBy(o => o.Ordinal))
                .ThenInclude(o => o.Children.OrderBy(c => c.Ordinal))
                .AsQueryable();

            screenResultListQuery = DynamicScreenFilter(screenListQuery, screenResultListQuery);

            // HasExports is true when any auto_export row matches both the protocol id and the
            // version. UserName comes from the user whose Sub equals CreatedBy and is an empty
            // string when there is no match.
            var screenResultList = screenResultListQuery == null ?
                    null :
                    screenResultListQuery.Select(s => new ScreenResultList()
                    {
                        Id = s.Id,
                        ProtocolName = s.Protocol != null ? s.Protocol.Name : null,
                        HasExports = _context.auto_export.Any(a => a.ProtocolId == s.ProtocolId && a.ProtocolVersion == s.ProtocolVersion),
                        Comments = s.Comments,
                        Status = s.ScreenState,
                        StartedAt = s.StartedAt,
                        UserName = _context.user
                        .Where(u => u.Sub == s.CreatedBy)
                        .Select(x => x.Name)
                        .FirstOrDefault() ?? string.Empty,
                        MeasurementSequence = s.Protocol.Operations.ToList(),
                        FirstMeasurmentName = s.Protocol.Operations.Select(x => x.Name).FirstOrDefault() ?? string.Empty,
                    });

            // A leading '-' means descending. For example, "-x", where x parses to a
            // ScreenResultsSortParameters member, becomes "-" plus that member's EnumMember value.
            // A null or unparseable Sort leaves the list unsorted.
            if (Enum.TryParse(screenListQuery.Sort?.TrimStart('-'), out ScreenResultsSortParameters parsedSortValue)
                && screenListQuery.Sort != null)
            {
                var desc = screenListQuery.Sort.StartsWith("-") ? "-" : string.Empty;
                screenResultList = screenResultList?.ApplySort(desc + parsedSortValue.ToEnumMemberAttrValue());
            }

            if (screenResultList == null) return Errors.Common.NotFound(
                code: ValidationErrorMessage.SCREEN_NOTFOUND_CODE,
                description: ValidationErrorMessage.SCREEN_NOTFOUND
            );

            // Page and PerPage are passed straight to the pagination extension, which runs the
            // query.
            return await screenResultList.GetPaginatedResult(screenListQuery.Page, screenListQuery.PerPage, cancellationToken);
        }

        /// <summary>
        /// Each filter entry maps a field key to a dictionary, and only that dictionary's first
        /// operator/value pair is used. An empty inner dictionary makes First() throw. Every
        /// predicate is chained with another Where, so filters combine with AND. A null or empty
        /// filter returns the query unchanged.
        /// </summary>
        private IQueryable<Screen> DynamicScreenFilter(FetchListQuery screenListQuery, IQueryable<Screen> query)
        {
            if (screenListQuery.Filter?.Count > 0)
            {
                foreach (var filter in screenListQuery.Filter!)
                {
                    var key = filter.Key;
                    var op = filter.Value.Keys.ToList().First();
                    var value = filter.Value.Values.ToList().First();

                    Expression<Func<Screen, bool>>? lambda = null;

                    switch (key)
                    {
                        case "protocolName":
                            // The protocolName key is turned into the nested property path
                            // Protocol.Name.
                            lambda = this.FilterExpression<Screen, Protocol>("Protocol.Name", op, value);
                            break;
                        case "operationName":
                            // The requested operator is ignored here, and equality on operation
                            // Name is always used. Wrapping it in Any means a screen matches when
                            // at least one operation of its protocol has exactly that name.
                            var paramLambda = this.FilterExpression<Operation, Operation>(
                                filterKey: "Name", 
                                filterType: Op.Eq, 
                                filterValue: value);
                            lambda = this.FilterExpression<Screen, Operation>(
                                "Protocol.Operations",
                                Op.Any,
                                null,
                                nestedFilterExpresion: paramLambda
                            );
                            break;
                        default:
                            //Handle Screen object
                            lambda = this.FilterExpression<Screen, Screen>(key, op, value);
                            break;
                    }

                    if(lambda != null && query != null)
                    {
                        query = query.Where(lambda);
                    }
                }
            }

            return query;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Both deletes run directly in the database without loading entities. Well measurements go
        /// first so that no rows still reference a screen when it is deleted. A null or empty id
        /// list returns false without touching the database.
        /// </summary>
        public async Task<ErrorOr<bool>> DeleteScreen(ScreenIdListDto screenIds, CancellationToken cancellationToken)
        {
            bool isSuccess = false;

            if (screenIds != null && screenIds.Ids?.Count > 0)
            {
                //Delete child properties first
                await _context.well_measurement
                    .Where(s => screenIds.Ids!.ToArray().Contains(s.ScreenId))
                    .ExecuteDeleteAsync();

                // Success needs the deleted count to equal the id count. For example, Ids [3, 3]
                // deletes one screen, and 1 != 2 gives false even though the row is gone.
                isSuccess = await _context.screen
                    .Where(s => screenIds.Ids!.ToArray().Contains(s.Id))
                    .ExecuteDeleteAsync() 
                    == screenIds.Ids?.Count;
            }

            return isSuccess;
        }
        #endregion

        #region Update
        /// <summary>
        /// Delegates to the base class, keyed by the screen's Id.
        /// </summary>
        public async Task<ErrorOr<bool>> UpdateScreen(Screen updateScreen, CancellationToken cancellationToken)
        {
            return await base.UpdateAsync<Screen>(updateScreen, updateScreen.Id);
        }
        #endregion

        #region Protocol Sync & Versioning

        /// <summary>
        /// Count the screens on this protocol, optionally limited to one protocol version
        /// </summary>
        public async Task<ErrorOr<int>> FindProtocolScreenCountAsync(Guid protocolId, Guid? protocolVersion, CancellationToken cancellationToken)
        {
            // A null protocolVersion counts screens on every version of the protocol.
            return await _context.screen
                .CountAsync(s => s.ProtocolId == protocolId && (protocolVersion == null || s.ProtocolVersion == protocolVersion.Value), cancellationToken);
        }

        /// <summary>
        /// Sync a screen with a new protocol version by updating measurements
        /// </summary>
        public async Task<ErrorOr<bool>> SyncScreenWithNewProtocolVersion(
            int screenId, 
            Guid protocolVersion, 
            Dictionary<int, int> operationIdMappings, 
            CancellationToken cancellationToken)
        {
            // A failed user resolution returns its errors before anything is loaded or changed.
            var userResolve = await _userResolverService.FindUserAsync(cancellationToken);
            if (userResolve.IsError) return userResolve.Errors;

            // Update the screen to use the new protocol version
            var screen = await _context.screen
                .FirstOrDefaultAsync(s => s.Id == screenId, cancellationToken);

            // A missing screen gives false, not an error.
            if (screen == null) return false;

            screen.ProtocolVersion = protocolVersion;
            screen.UpdatedAt = DateTime.UtcNow;
            // Syncing to the new version clears the modified flag.
            screen.IsModified = false;

            // Update all well measurements to use new operation IDs
            var wellMeasurements = await _context.well_measurement
                .Where(wm => wm.ScreenId == screenId)
                .ToListAsync(cancellationToken);
            // Both queries are tracked on the same context, so wellRecords holds the same
            // instances as wellMeasurements. It is used below to find every measurement that
            // shares an unmapped operation id.
            var wellRecords = await _context.well_measurement
                .Where(wr => wr.ScreenId == screenId)
                .ToListAsync(cancellationToken);

            // With mappings {5→12}, a measurement on operation 5 moves to 12. A measurement on
            // operation 7 has no key and takes the delete branch.
            foreach (var measurement in wellMeasurements)
            {
                // Update to new operation ID if mapping exists
                if (operationIdMappings.ContainsKey(measurement.OperationId))
                {
                    measurement.OperationId = operationIdMappings[measurement.OperationId];
                }
                else
                {
                    // If operation not found in new version delete the operationresults rows and well_measurements rows
                    var operationResults = await _context.operation_results
                        .Where(or => or.ScreenId == screenId && _context.operation.Any(o => o.Id == measurement.OperationId && o.Name == or.OperationName))
                        .ToListAsync(cancellationToken);
                    // Operation results are linked by OperationName, not id. This removes rows for
                    // this screen whose name equals the name of the unmapped operation.
                    _context.operation_results.RemoveRange(operationResults);
                    // Every measurement with the unmapped id is removed, the current one included.
                    // Later iterations with the same id repeat the results query and the removal.
                    var wellRecordsToDelete = wellRecords.Where(wr => wr.OperationId == measurement.OperationId).ToList();
                    _context.well_measurement.RemoveRange(wellRecordsToDelete);
                    _context.well_measurement.Remove(measurement);

                }

                // This is set on removed measurements too, and those stay Deleted, so the save
                // still deletes them.
                measurement.UpdatedAt = DateTime.UtcNow;
            }

            // One save commits the new version, the remapped ids and all deletions together. The
            // row count is ignored.
            await _context.SaveChangesAsync(cancellationToken);
            return true;
        }

        /// <summary>
        /// Mark a screen as modified
        /// </summary>
        public async Task<ErrorOr<bool>> MarkScreenAsModified(int screenId, CancellationToken cancellationToken)
        {
            // The screen is looked up before the user, so a missing screen returns false even when
            // user resolution would fail.
            var screen = await _context.screen
                .FirstOrDefaultAsync(s => s.Id == screenId, cancellationToken);

            if (screen == null) return false;

            var userResolve = await _userResolverService.FindUserAsync(cancellationToken);
            if (userResolve.IsError) return userResolve.Errors;

            screen.IsModified = true;
            // ModifiedBy records the resolved user's Sub.
            screen.ModifiedBy = userResolve.Value.Sub;
            // Each of these two timestamps calls DateTime.UtcNow separately, so they can differ
            // slightly.
            screen.ModifiedAt = DateTime.UtcNow;
            screen.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync(cancellationToken);
            return true;
        }

        #endregion
    }
}
