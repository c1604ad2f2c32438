/*
 * Reads, writes and deletes protocol rows through an EF Core context, loading their operations,
 * calculations, auto-exports and plate maps, and keeps paginated protocol lists in a memory cache.
 * GetAllProtocols caches unfiltered pages under keys built from a fixed prefix plus page, size and
 * sort, and records each key in a shared HashSet. After a successful write, SaveProtocol,
 * UpdateProtocol, DeleteProtocol and DeleteProtocols call UpdateCacheData, which removes every
 * recorded key containing that prefix. GetProtocol wraps GetAllProtocolWithFullDetails, which
 * filters by id, current flag and version and then attaches plate maps fetched through the plate
 * map repository. Creator and modifier names are resolved by matching stored ids against user Sub
 * values.
 */
using ErrorOr;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos.Pagination;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Extensions;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.Entities.Interfaces;
using BRITELIX.DatabaseService.IRepository;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Microsoft.Extensions.Caching.Memory;

namespace BRITELIX.DatabaseService.Repository;

/// <summary>
/// Repository for Protocols
/// </summary>
public class ProtocolRepository : BaseRepository, IProtocolRepository
{
    private readonly ProtocolDBContext _context;
    private IPlateMapRepository _plateMapRepository;
    private IMemoryCache _memoryCache;
    /// <summary>
    /// Prefix shared by every list cache key; UpdateCacheData matches keys by substring of this
    /// value, so any key containing it is dropped on invalidation.
    /// </summary>
    private const string _protocolListCacheKey = "getallprotocols";
    /// <summary>
    /// Records every list cache key written by GetAllProtocols so UpdateCacheData can find and
    /// remove them; all reads and writes here lock on the set itself.
    /// </summary>
    private readonly HashSet<string> _cacheKeys;
    private readonly IUserResolverService _userResolverService;
    /// <summary>
    /// Constructor for ProtocolRepository
    /// </summary>
    /// <param name="context"></param>
    /// <param name="memoryCache"></param>
    public ProtocolRepository(ProtocolDBContext context, IPlateMapRepository plateMapRepository, IMemoryCache memoryCache, HashSet<string> cacheKeys, IUserResolverService userService) : base(context)
    {
        _context = context;
        _plateMapRepository = plateMapRepository;
        _memoryCache = memoryCache;
        _cacheKeys = cacheKeys;
        _userResolverService = userService;
    }

    /// <summary>
    /// Retrieves a protocol from the database with all its associated information.
    /// </summary>
    /// <param name="protocolId">The unique identifier of the protocol.</param>
    /// <param name="cancellationToken">A cancellation token to cancel the operation if needed.</param>
    /// <returns>An instance of ErrorOr containing the protocol or an error message if not in database</returns>
    public async Task<ErrorOr<Protocol>> GetProtocol(Guid protocolId, bool? isCurrent, CancellationToken cancellationToken, ProtocolStep? configurationStep = null, Guid? version = null, bool getParallelDescriptions = false)
    {
        // GetAllProtocolWithFullDetails returns an error rather than an empty list when nothing
        // matches, so a success here always carries at least one protocol.
        var result = await GetAllProtocolWithFullDetails(protocolId, isCurrent, configurationStep, cancellationToken, version);
        if (result.IsError)
        {
            return result.Errors;
        }

        // Only the first row is returned; with isCurrent null and no version, several versions of
        // one id can match and the first one in query order wins.
        return result.Value.FirstOrDefault()!;
    }

    /// <summary>
    /// Retrieves a protocol from the database with all its associated information.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token to cancel the operation if needed.</param>
    /// <returns>An instance of ErrorOr containing the protocol or an error message if not in database</returns>
    public async Task<ErrorOr<List<Protocol>>> GetAllProtocolWithFullDetails(Guid protocolId, bool? isCurrent, ProtocolStep? configurationStep, CancellationToken cancellationToken, Guid? version = null)
    {
        var query = _context.protocol
            .Include(a => a.ProtocolsPlateMaps)
            .Include(a => a.PlateType) // Include the PlateType navigation property
            .AsQueryable();

        // A null configurationStep loads every section; a specific step loads only its own
        // section, keeping partial reads for one configuration step smaller.
        if (configurationStep is null or ProtocolStep.OPERATIONS)
        {
            query = query
                .Include(a => a.Operations!.OrderBy(op => op.Ordinal))
                .ThenInclude(a => a.Children)
                .Where(a => a.Operations != null);
        }

        if (configurationStep is null or ProtocolStep.CALCULATIONS)
        {
            query = query
                .Include(a => a.Calculations!.OrderBy(c => c.Ordinal))
                .Where(a => a.Calculations != null);
        }
        if (configurationStep is null or ProtocolStep.AUTO_EXPORT)
        {
            query = query
                .Include(a => a.AutoExports!.OrderBy(exp => exp.CreatedAt))
                .Where(a => a.AutoExports != null);
        }

        // A null isCurrent applies no filter, so both current and non-current rows of the id can
        // match.
        if (isCurrent != null)
            query = query.Where(i => i.IsCurrent == isCurrent.Value);

        query = query.Where(a => a.Id == protocolId);

        // The version filter is applied only for a non-empty Guid; null or Guid.Empty returns
        // every version of the id that passed the other filters.
        if (version is Guid id && id != Guid.Empty)
        {
            query = query.Where(a => a.Version == version.Value);
        }

        // When configurationStep is null, creator and modifier names come from a user subquery
        // matched on Sub in the same SQL query; otherwise the raw stored ids pass through
        // unchanged. AsNoTracking means the returned entities are not tracked, so edits to them
        // are not saved by a later SaveChanges on this context.
        var protocols = (await query
            .Select(p => new
            {
                Protocol = p,
                CreatedUserName = configurationStep == null ? _context.user.Where(u => u.Sub == p.CreatedBy).Select(u => u.Name).FirstOrDefault() : p.CreatedBy,
                ModifiedUserName = configurationStep == null ? _context.user.Where(u => u.Sub == p.LastModifiedBy).Select(u => u.Name).FirstOrDefault() : p.LastModifiedBy
            })
            .AsNoTracking()
            .ToListAsync(cancellationToken))
            .Select(x =>
            {
                // A CreatedBy containing the fixed marker string (case-insensitive) is kept as
                // stored; any other value is replaced by the looked-up name, which is null when no
                // user has that Sub.
                x.Protocol.CreatedBy = x.Protocol.CreatedBy?.Contains("fenravio", StringComparison.OrdinalIgnoreCase) ?? false ? x.Protocol.CreatedBy : x.CreatedUserName;
                // Unlike CreatedBy, LastModifiedBy is always replaced, so it becomes null whenever
                // a full load finds no matching user.
                x.Protocol.LastModifiedBy = x.ModifiedUserName;
                return x.Protocol;
            })
            .ToList();

        // No matching row at all becomes a NotFound error instead of an empty list.
        if (protocols is null || protocols.Count == 0)
        {
            return Errors.Common.NotFound(ValidationErrorMessage.PROTOCOL_NOTFOUND_CODE, ValidationErrorMessage.PROTOCOL_NOTFOUND);
        }
        else
        {
            // Plate maps are fetched separately through the plate map repository and only when all
            // steps or the PLATE_MAP step are requested.
            if (configurationStep is null or ProtocolStep.PLATE_MAP)
            {
                if (protocols != null)
                {
                    foreach (var protocol in protocols)
                    {
                        if (protocol.ProtocolsPlateMaps != null && protocol.ProtocolsPlateMaps.Count > 0)
                        {
                            // Only the first plate map link is resolved. A failed fetch for any
                            // protocol aborts the whole call and returns that error, discarding
                            // protocols already processed.
                            var plateMapResult = await _plateMapRepository.FetchPlateMapByGuid(protocol.ProtocolsPlateMaps[0].PlateMapId, cancellationToken);
                            if (plateMapResult.IsError)
                            {
                                return plateMapResult.Errors;
                            }
                            protocol.ProtocolsPlateMaps[0].PlateMap = plateMapResult.Value;
                            // The same fetched plate map is attached to both the link row and the
                            // protocol, so callers can reach it either way.
                            protocol.PlateMap = plateMapResult.Value;
                            // Include orders only the top-level operations, so children are sorted
                            // by Ordinal here in memory. This happens only inside the plate-map
                            // branch and only for protocols that have a plate map link.
                            protocol.Operations?.ForEach(op =>
                            {
                                if (op.Children != null)
                                    op.Children = op.Children.OrderBy(c => c.Ordinal).ToList();
                            });
                        }
                    }
                }
            }
        }
        return protocols ?? [];
    }

    /// <summary>
    /// Retrieves all protocols from the database with pagination support.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token to cancel the operation if needed.</param>
    /// <param name="paginationQuery">The Pagination filter.</param>
    /// <param name="protocolListQuery">Filters on Archived, Modified Date and Search</param>
    /// <returns>An instance of ErrorOr containing the list of protocols.</returns>
    public async Task<ErrorOr<PaginatedListDto<Protocol>>> GetAllProtocols(FetchListQuery protocolListQuery, CancellationToken cancellationToken)
    {
        // Example: page 2, perPage 10, sort "-Name" gives the key "getallprotocols-2_10_-Name";
        // filters are not part of the key.
        string cacheKey = $"{_protocolListCacheKey}-{protocolListQuery.Page}_{protocolListQuery.PerPage}_{protocolListQuery.Sort}";
        // The cache is read only when Filter is non-null and empty. A null Filter makes the
        // comparison false, so such requests neither read nor write the cache.
        if (protocolListQuery.Filter?.Count == 0)
        {
            var cacheResult = _memoryCache.Get<PaginatedListDto<Protocol>>(cacheKey);
            if (cacheResult is not null)
                return cacheResult;
        }
        // Lists show only current, non-deleted versions. Plate map links are filtered to those
        // whose PlateMap is present.
        IQueryable<Protocol> query = _context.protocol
            .Where(p => p.IsCurrent == true && p.DeletedAt == null)
            .Include(p => p.Operations!.OrderBy(op => op.Ordinal))
            .ThenInclude(o => o.Children)
            .Include(p => p.Calculations!.OrderBy(op => op.Ordinal))
            .Include(p => p.ProtocolsPlateMaps!.Where(pm => pm.PlateMap != null))
            .ThenInclude(pm => pm.PlateMap);

        if (protocolListQuery.Filter?.Count > 0)
        {
            // Each filter key maps to a dictionary of operator to value; only its first entry is
            // used, and any further operators under the same key are ignored.
            foreach (var filter in protocolListQuery.Filter)
            {
                string field = filter.Key;
                var sampleTypeFilter = filter.Value;
                var filterType = sampleTypeFilter.First().Key;
                var filterValue = sampleTypeFilter.First().Value;

                // measurementSequence keeps protocols having any operation whose Type matches;
                // plateType filters on PlateFormat; createdBy goes through the user lookup; errors
                // and optics add no condition; any other key is treated as a Protocol property
                // name.
                Expression<Func<Protocol, bool>>? expression = field switch
                {
                    "measurementSequence" => FilterExpression<Protocol, Operation>("Operations", Op.Any, null, FilterExpression<Operation, Operation>("Type", filterType, filterValue)),
                    "plateType" => FilterExpression<Protocol, Protocol>("PlateFormat", filterType, filterValue),
                    "createdBy" => BuildCreatedByFilter(filterType, filterValue),
                    "errors" => null,
                    "optics" => null,
                    _ => FilterExpression<Protocol, Protocol>(field, filterType, filterValue)
                };

                query = expression is null ? query : query.Where(expression);
            }
        }

        // The projection builds new Protocol objects holding only the listed properties, and
        // everything else keeps its default. CreatedBy falls back from the looked-up name to the
        // stored value if it contains the marker, and otherwise to an empty string. ToLower is
        // used because this expression is translated to SQL.
        var joinedQuery = query.Select(p => new
        {
            Protocol = p,
            CreatedUserName = _context.user.Where(u => u.Sub == p.CreatedBy).Select(u => u.Name).FirstOrDefault(),
            ModifiedUserName = _context.user.Where(u => u.Sub == p.LastModifiedBy).Select(u => u.Name).FirstOrDefault()
        })
        .Select(x => new Protocol
        {
            Id = x.Protocol.Id,
            Name = x.Protocol.Name,
            Description = x.Protocol.Description,
            PlateFormat = x.Protocol.PlateFormat,
            Version = x.Protocol.Version,
            CreatedAt = x.Protocol.CreatedAt,
            CreatedBy = x.CreatedUserName ?? ((x.Protocol.CreatedBy ?? string.Empty).ToLower().Contains("fenravio") ? x.Protocol.CreatedBy : string.Empty),
            LastModifiedBy = x.ModifiedUserName,
            PlateType = x.Protocol.PlateType,
            ProtocolsPlateMaps = x.Protocol.ProtocolsPlateMaps,
            Operations = x.Protocol.Operations,
            Calculations = x.Protocol.Calculations,
            IsFactoryPreset = x.Protocol.IsFactoryPreset
        });

        if (!string.IsNullOrWhiteSpace(protocolListQuery.Sort))
        {
            // A leading '-' marks descending order; TrimStart strips all leading dashes before
            // parsing, so "--Name" parses the same as "-Name".
            var parameter = protocolListQuery.Sort.TrimStart('-');
            // The parse is case-sensitive, and an unknown name leaves the query unsorted without
            // any error.
            var isValidEnum = Enum.TryParse<ProtocolSortParameters>(parameter, out var sortBy);
            // The enum member attribute value, not the enum name, is what ApplySort receives,
            // prefixed by the direction sign.
            var direction = protocolListQuery.Sort.StartsWith("-") ? "-" : string.Empty;
            if (isValidEnum)
                joinedQuery = joinedQuery.ApplySort($"{direction}{sortBy.ToEnumMemberAttrValue()}");
        }
        var result = await joinedQuery.
           GetPaginatedResult(protocolListQuery.Page, protocolListQuery.PerPage, cancellationToken);
        if (result.IsError)
        {
            return result.Errors;
        }
        if (result.Value is not null)
        {
            // Only unfiltered requests are cached; the same null-versus-empty Filter rule as the
            // read applies.
            if (protocolListQuery.Filter?.Count == 0)
            {
                // Set and Add happen under the same lock UpdateCacheData takes, so an invalidation
                // cannot clear the set between the cache write and the key being recorded. No
                // expiry is given, so entries remain until invalidated or evicted by the cache.
                lock (_cacheKeys)
                {
                    _memoryCache.Set(cacheKey, result.Value);
                    _cacheKeys.Add(cacheKey);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Turns a createdBy filter into a condition on stored creator ids, since the filter value is a
    /// display name but protocols store the user's Sub.
    /// </summary>
    private Expression<Func<Protocol, bool>> BuildCreatedByFilter(Op filterType, string filterValue)
    {
        // A filter value that is a substring of the marker word (case-insensitive), such as "fen",
        // is matched directly against the stored CreatedBy instead of user names.
        if ("Fenravio".Contains(filterValue, StringComparison.OrdinalIgnoreCase))
        {
            return FilterExpression<Protocol, Protocol>("createdBy", filterType, filterValue);
        }
        // Builds a subquery of user Subs whose names match case-insensitively with the chosen
        // operator; other operators fall back to an empty id sequence.
        var userIdsQuery = filterType switch
        {
            Op.Contains => _context.user
                .Where(u => u.Name.ToLower().Contains(filterValue.ToLower()))
                .Select(u => u.Sub),

            Op.StartsWith => _context.user
               .Where(u => u.Name.ToLower().StartsWith(filterValue.ToLower()))
               .Select(u => u.Sub),

            Op.EndsWith => _context.user
                .Where(u => u.Name.ToLower().EndsWith(filterValue.ToLower()))
                .Select(u => u.Sub),

            Op.Eq => _context.user
                .Where(u => u.Name.ToLower() == filterValue.ToLower())
                .Select(u => u.Sub),

            _ => Enumerable.Empty<string>().AsQueryable()
        };

        // The subquery is embedded in the returned expression, so the user lookup runs inside the
        // protocol query rather than as a separate round trip.
        return p => userIdsQuery.Contains(p.CreatedBy);
    }

    /// <summary>
    /// Saves a  protocol.
    /// </summary>
    /// <param name="protocol"></param>
    /// <param name="cancellationToken">A cancellation token to cancel the operation if needed.</param>
    /// <returns></returns>
    public async Task<ErrorOr<Protocol>> SaveProtocol(Protocol protocol, CancellationToken cancellationToken)
    {
        // Clearing the PlateType navigation keeps AddAsync from adding a plate type object from
        // the incoming graph; only the foreign key value on the protocol is saved. The same
        // applies to the plate map's PlateType.
        protocol.PlateType = null; //need to assign Guid Value instead of EF Generated Guid
        if (protocol.PlateMap?.PlateType is not null)
        {
            protocol.PlateMap.PlateType = null;
        }
        await _context.protocol.AddAsync(protocol, cancellationToken);
        // The count includes every row written from the graph, including children, so zero means
        // nothing was saved at all.
        int result = await _context.SaveChangesAsync(cancellationToken);
        if (result == 0)
        {
            return Errors.Common.Failure(ValidationErrorMessage.INVALID_DATA, ValidationErrorMessage.INVALID_DATA);
        }
        if (result > 0)
        {
            // The returned Task is not awaited, so cache invalidation runs in the background and
            // may finish after this method returns.
            UpdateCacheData(_protocolListCacheKey, cancellationToken);
        }
        // Re-reads the saved row with full details, using its IsCurrent and Version, so the caller
        // receives resolved user names and plate map.
        return await GetProtocol(protocol.Id, protocol.IsCurrent, cancellationToken, null, protocol.Version);
    }

    /// <summary>
    /// Update the protocol with associated childerns
    /// </summary>
    /// <param name="protocol"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<ErrorOr<bool>> UpdateProtocol(Protocol updateProtocol, ProtocolStep? configurationStep, CancellationToken cancellationToken)
    {
        // The timestamp is set on the entity before the base UpdateAsync persists it, so it is
        // saved with the same update.
        updateProtocol.LastModifiedAt = DateTime.UtcNow;
        var result = await UpdateAsync(updateProtocol, updateProtocol.Id, updateProtocol.Version);
        // Only the first plate map link is considered, matching how GetAllProtocolWithFullDetails
        // loads plate maps.
        var plateMap = updateProtocol.ProtocolsPlateMaps?.FirstOrDefault()?.PlateMap;
        if (result)
        {
            if (plateMap is not null)
            {
                await UpdateAsync(plateMap, plateMap.Id);
                // Sample groups are fully replaced, deleting by plate map id and inserting the
                // supplied list, only when the PLATE_MAP step is being saved.
                if (configurationStep is ProtocolStep.PLATE_MAP)
                    await DeleteAndInsertAsync<SampleGroup>(i => i.PlateMapId == plateMap.Id, plateMap.DefinedSampleGroups);
            }
            if (updateProtocol.Operations != null)
            {
                await UpdateListAsync(updateProtocol.Operations, includeProperties: ["Id"]);
                if (updateProtocol.Operations != null && updateProtocol.Operations.Count > 0)
                {
                    // Each operation's children are written after the operation list itself, one
                    // list per operation, skipping operations with no children.
                    foreach (var op in updateProtocol.Operations)
                    {
                        if (op.Children != null && op.Children.Count > 0)
                            await UpdateListAsync(op.Children, includeProperties: ["Id"]);
                    }
                }
            }
            if (updateProtocol.Calculations != null)
                await UpdateListAsync(updateProtocol.Calculations, includeProperties: ["Id"]);

            if (updateProtocol.AutoExports != null)
            {
                // Every auto-export is stamped with this protocol's id and version before saving,
                // so exports sent without these keys still attach to the version being updated.
                updateProtocol.AutoExports?.ForEach(item =>
                {
                    item.ProtocolId = updateProtocol.Id;
                    item.ProtocolVersion = updateProtocol.Version;
                });
                await UpdateListAsync(updateProtocol.AutoExports, includeProperties: ["Id"]);
            }

            if (result)
            {
                UpdateCacheData(_protocolListCacheKey, cancellationToken);
            }
        }

        // Child list updates are awaited but their outcomes are not checked; the returned value
        // reflects only the protocol row update.
        return result;
    }


    /// <summary>
    /// Deletes a protocol by ID.
    /// </summary>
    /// <param name="protocolId">The ID of the protocol to delete.</param>
    /// <param name="cancellationToken">A cancellation token to cancel the operation.</param>
    /// <returns>An ErrorOr containing a boolean indicating success or error details.</returns>
    public async Task<ErrorOr<bool>> DeleteProtocol(Guid protocolId, CancellationToken cancellationToken)
    {
        // Fetch the protocol with its associated plates using a database call
        var protocol = await _context.protocol
            .Include(p => p.ProtocolsPlateMaps)
            .Include(o => o.Operations)
            .Where(p => p.Id == protocolId)
            .Include(c => c.Calculations)
            .Where(p => p.Id == protocolId)
            .Include(a => a.AutoExports)
            .Where(p => p.Id == protocolId)
            .FirstOrDefaultAsync(cancellationToken);

        // A missing id becomes a NotFound error rather than false.
        if (protocol == null)
        {
            return Errors.Common.NotFound(ValidationErrorMessage.PROTOCOL_NOTFOUND_CODE, ValidationErrorMessage.PROTOCOL_NOTFOUND);
        }

        // Set PlateType to null if it should be handled differently
        protocol.PlateType = null;

        // Remove the protocol
        _context.protocol.Remove(protocol);

        // Save changes asynchronously
        var result = await _context.SaveChangesAsync(cancellationToken);

        if (result < 0) // Negative should not be accepted
        {
            return Errors.Common.Failure(ValidationErrorMessage.INVALID_DATA, ValidationErrorMessage.INVALID_DATA);
        }

        if (result > 0)
        {
            UpdateCacheData(_protocolListCacheKey, cancellationToken);
        }

        // Zero affected rows yields false without an error.
        return result > 0;
    }


    /// <summary>
    /// Check if Protocol Name Exists or not
    /// </summary>
    /// <param name="protocolName"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<ErrorOr<bool>> CheckProtocolNameExists(string protocolName, CancellationToken cancellationToken)
    {
        // Any row with this exact name counts, whatever its version, current flag or deletion
        // state.
        var protocol = await _context.protocol.FirstOrDefaultAsync(protocol => protocol.Name == protocolName, cancellationToken);
        return protocol != null;
    }

    /// <summary>
    /// Update the given sequence List with New Ordinal 
    /// </summary>
    /// <param name="sequenceList"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<ErrorOr<bool>> UpdateSequenceOrdinals<TEntity>(object entityId, int newOrdinal, CancellationToken cancellationToken) where TEntity : class
    {
        var result = await UpdateOrdinals<TEntity>(entityId, newOrdinal, cancellationToken);
        return result > 0;
    }

    /// <summary>
    /// Search for Protocol Names
    /// </summary>
    /// <param name="protocolName"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<ErrorOr<List<string>>> SearchProtocolNames(string protocolName, CancellationToken cancellationToken)
    {
        // Prefix match on the name, returned in descending name order; an empty result becomes a
        // NotFound error.
        var protocols = await _context.protocol
            .Where(protocol => protocol.Name.StartsWith(protocolName))
            .AsNoTracking()
            .OrderByDescending(protocol => protocol.Name)
            .Select(c => c.Name)
            .ToListAsync(cancellationToken);
        ErrorOr<List<string>> protocolNames = protocols;
        if (protocols.Any()) return protocolNames;
        return Errors.Common.NotFound(ValidationErrorMessage.PROTOCOL_NOTFOUND_CODE, ValidationErrorMessage.PROTOCOL_NOTFOUND);
    }

    /// <summary>
    /// Get Protocol Information by Protocol Guids List
    /// </summary>
    /// <param name="protocolIds"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>Protocols from the DB</returns>
    public async Task<ErrorOr<List<Protocol>>> GetProtocols(List<Guid> protocolIds, CancellationToken cancellationToken)
    {
        // Ids with no matching row are silently left out; NotFound is returned only when none of
        // the ids match.
        var protocols = await _context.protocol.Where(p => protocolIds.Contains(p.Id)).ToListAsync(cancellationToken);
        ErrorOr<List<Protocol>> protocolList = protocols;
        if (protocols.Any()) return protocolList;
        return Errors.Common.NotFound(ValidationErrorMessage.PROTOCOL_NOTFOUND_CODE, ValidationErrorMessage.PROTOCOL_NOTFOUND);
    }

    /// <summary>
    /// Delete the set of Protocols from DB 
    /// </summary>
    /// <param name="protocolIds"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<ErrorOr<bool>> DeleteProtocols(List<Guid> protocolIds, CancellationToken cancellationToken)
    {
        ErrorOr<bool> status = false;
        var protocols = await _context.protocol.Where(p => protocolIds.Contains(p.Id)).ToListAsync(cancellationToken);
        if (protocols == null)
        {
            return Errors.Common.NotFound(ValidationErrorMessage.PROTOCOL_NOTFOUND_CODE, ValidationErrorMessage.PROTOCOL_NOTFOUND);
        }
        // An empty match returns false without an error and without touching the cache.
        if (protocols.Count > 0)
        {
            _context.protocol.RemoveRange(protocols);
            var result = await _context.SaveChangesAsync(cancellationToken);
            if (result > 0)
            {
                UpdateCacheData(_protocolListCacheKey, cancellationToken);
            }
            // Zero affected rows after a non-empty removal is reported as a failure rather than
            // false.
            if (result == 0)
            {
                return Errors.Common.Failure(ValidationErrorMessage.INVALID_DATA, ValidationErrorMessage.INVALID_DATA);
            }

            status = result > 0;
            return status;
        }
        return status;
    }

    /// <summary>
    /// ResetSampleGroups the set of SampleGroups to DB 
    /// </summary>
    /// <param name="plateMap"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<ErrorOr<bool>> ResetSampleGroups(PlateMap plateMap, CancellationToken cancellationToken)
    {
        // Replaces all sample groups for the plate map with its DefinedSampleGroups list in one
        // delete-and-insert call.
        return await DeleteAndInsertAsync<SampleGroup>(i => i.PlateMapId == plateMap.Id, plateMap.DefinedSampleGroups);
    }

    /// <summary>
    /// Mark the Protocol as modified on any successfull operation
    /// </summary>
    /// <param name="protocolId"></param>
    /// <param name="version"></param>
    /// <param name="isCurrent"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<ErrorOr<bool>> MarkProtocolAsModified(Guid protocolId, Guid? version = null, bool isCurrent = true, CancellationToken cancellationToken = default)
    {
        // Only LastModifiedAt is changed, by a bulk update issued directly to the database, so
        // tracked entities in this context keep their old value.
        var result = await UpdateProtocolModified(protocolId: protocolId, version, isCurrent, updateProtocol => updateProtocol.SetProperty(p => p.LastModifiedAt, DateTime.UtcNow), cancellationToken);
        // Removes the explore cache entry for this protocol, keyed with the version when one is
        // given. These keys are not recorded in the key set, and the list cache is left as is.
        _memoryCache.Remove(version is null ? $"exploreprotocol-{protocolId}" : $"exploreprotocol-{protocolId}-{version}");
        return result > 0 ? true : false;
    }

    /// <summary>
    /// A null version matches rows of the id with the given IsCurrent; otherwise it matches that
    /// exact version, whatever its current flag.
    /// </summary>
    private async Task<int> UpdateProtocolModified(Guid protocolId, Guid? version, bool isCurrent, Action<Microsoft.EntityFrameworkCore.Query.UpdateSettersBuilder<Protocol>> setters, CancellationToken cancellationToken)
    {
        return await _context.protocol
            .Where(p => p.Id == protocolId && (version == null ? p.IsCurrent == isCurrent : p.Version == version))
            .ExecuteUpdateAsync(setters, cancellationToken);
    }

    /// <summary>
    /// Remove the values from the <see cref="_memoryCache"/> based on key
    /// </summary>
    /// <param name="cacheKey"></param>
    public Task UpdateCacheData(string prefix, CancellationToken cancellationToken)
    {
        // Removal runs on the thread pool, and callers in this class do not await it.
        return Task.Run(() =>
        {
            lock (_cacheKeys)
            {
                if (_cacheKeys.Count > 0)
                {
                    // The set is copied with ToList before iterating because removing from a
                    // HashSet while enumerating it directly would throw.
                    foreach (var key in _cacheKeys.ToList())
                    {
                        // Matching is by substring, so a key containing the prefix anywhere is
                        // removed, from both the cache and the key set.
                        if (key.Contains(prefix))
                        {
                            _memoryCache.Remove(key);
                            _cacheKeys.Remove(key);
                        }
                    }
                }
            }
        });
    }
}
