/*
 * Reads and writes plate type records through the EF Core ProtocolDBContext and wraps each outcome
 * in ErrorOr, so callers get either the value or a NotFound or Failure error instead of an
 * exception for expected misses. It supports lookups by Guid or by name plus well grid, a summary
 * projection for listings, insert, bulk delete, protocol counts from a database function, and an
 * update handled by BaseRepository.
 */
using ErrorOr;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.DBMigrationContext;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BRITELIX.DatabaseService.Repository;

public class PlateTypeRepository : BaseRepository, IPlateTypeRepository
{
    private readonly ProtocolDBContext _context;

    public PlateTypeRepository(ProtocolDBContext context) : base(context)
    {
        _context = context;
    }

    public async Task<ErrorOr<PlateType>> GetPlateType(Guid plateTypeId, CancellationToken cancellationToken)
    {
        // FirstOrDefaultAsync yields null when no row has this Guid, and that null is turned into
        // a NotFound error below.
        var records = await _context.plate_type.FirstOrDefaultAsync(a => a.Guid == plateTypeId, cancellationToken);
        if (records is null)
        {
            return Errors.Common.NotFound(ValidationErrorMessage.PLATETYPE_NOTFOUND_CODE, ValidationErrorMessage.PLATETYPE_NOTFOUND);
        }
        return records;
    }

    public async Task<ErrorOr<PlateType>> FetchPlateTypeByNameAndWells(string name, int wellsX, int wellsY, CancellationToken cancellationToken)
    {
        // All three values must match the same row; a plate type with the right name but a
        // different grid is reported as not found.
        var records = await _context.plate_type.FirstOrDefaultAsync(a => a.Name.Equals(name) && a.WellsX == wellsX && a.WellsY == wellsY, cancellationToken);
        if (records is null)
        {
            return Errors.Common.NotFound(ValidationErrorMessage.PLATETYPE_NOTFOUND_CODE, $"{ValidationErrorMessage.PLATETYPE_NOTFOUND}- fetch by Name and Wells.");
        }
        return records;
    }

    public async Task<ErrorOr<List<PlateTypeSummaryDto>>> GetAllPlateTypesSummary(bool omitServiceTypes, CancellationToken cancellationToken)
    {
        IQueryable<PlateType> query = _context.plate_type.AsQueryable();
        // When omitServiceTypes is true, service types are left out; when false, every plate type
        // is listed.
        if (omitServiceTypes) query = query.Where(p => p.IsServiceType == false);

        // Format is the total well count, so a 12 by 8 plate gives 96; each user column looks up
        // the user whose Sub matches the stored value and falls back to that raw stored value when
        // no user matches.
        ErrorOr<List<PlateTypeSummaryDto>> plateTypes = await query.Select(i => new PlateTypeSummaryDto
        {
            Id = i.Guid,
            Name = i.Name,
            Format = i.WellsY * i.WellsX,
            color = i.PlateColor.ToString(),
            isFactoryPreset = i.IsFactoryPreset,
            CreatedAt = i.CreatedAt,
            CreatedBy = _context.user.Where(u => u.Sub == i.CreatedBy).Select(x => x.Name).FirstOrDefault() ?? i.CreatedBy,
            LastModifiedAt = i.LastModifiedAt,
            LastModifiedBy = _context.user.Where(u => u.Sub == i.LastModifiedBy).Select(x => x.Name).FirstOrDefault() ?? i.LastModifiedBy,
        }).ToListAsync(cancellationToken);

        if (plateTypes.Value == null) return Errors.Common.NotFound(ValidationErrorMessage.PLATETYPE_NOTFOUND_CODE, ValidationErrorMessage.PLATETYPE_NOTFOUND);

        return plateTypes;
    }

    public async Task<ErrorOr<PlateType>> SavePlateType(PlateType plateType, CancellationToken cancellationToken)
    {
        // AddAsync only starts tracking the entity; nothing is written until SaveChangesAsync
        // runs.
        await _context.plate_type.AddAsync(plateType, default);
        
        var saveStatus = await _context.SaveChangesAsync(cancellationToken);
        // A save that affects zero rows is reported as invalid data.
        if (saveStatus == 0)
        {
            return Errors.Common.Failure(ValidationErrorMessage.INVALID_DATA, ValidationErrorMessage.INVALID_DATA);
        }
        return plateType;
    }

    public async Task<ErrorOr<List<List<object>>>> FetchProtocolCount(Guid[] plateTypes, CancellationToken cancellationToken)
    {
        // The interpolated query sends the Guid array to fetch_protocol_count as a parameter, and
        // each row becomes a two-item list of Guid and count.
        var result = await _context.Database
            .SqlQuery<ProtocolCountRow>($"SELECT * FROM fetch_protocol_count({plateTypes})")
            .ToListAsync(cancellationToken);

        return result.Select(item => new List<object> { item.Guid, item.ProtocolCount }).ToList();
    }

    public async Task<ErrorOr<bool>> DeletePlateTypes(Guid?[] plateTypes, CancellationToken cancellationToken)
    {
        // ExecuteDeleteAsync runs one set-based DELETE in the database without loading or tracking
        // the entities, and returns how many rows it removed.
        var removed = await _context.plate_type.Where(p => plateTypes.Contains(p.Guid)).ExecuteDeleteAsync(cancellationToken);
        var result = (ErrorOr<bool>)(removed > 0);
        if (removed == 0)
        {
            return Errors.Common.NotFound(ValidationErrorMessage.PLATETYPE_NOTFOUND_CODE, ValidationErrorMessage.PLATETYPE_NOTFOUND);
        }

        return result;
    }

    public async Task<ErrorOr<bool>> UpdatePlateType(Guid plateTypeId, PlateType plateType, CancellationToken cancellationToken)
    {
        // The key given to UpdateAsync comes from plateType.Guid.
        return await UpdateAsync(plateType, plateType.Guid);
    }
}
