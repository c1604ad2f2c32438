using ErrorOr;
using Microsoft.EntityFrameworkCore;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Optics;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.Utilities.WebSocketClient;
using Npgsql;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.DatabaseService.Repository;

public class OperationResultRepository : BaseRepository, IOperationResultRepository
{
    #region Private Properties

    private readonly ProtocolDBContext _context;
    private readonly SharedConnectionState _sharedConnectionState;

    #endregion Private Properties

    #region Constructor

    public OperationResultRepository(ProtocolDBContext context, SharedConnectionState sharedConnectionState) : base(context)
    {
        _context = context;
        _sharedConnectionState = sharedConnectionState;
    }

    #endregion Constructor

    /// <summary>
    /// Saves plate results to operation results table.
    /// </summary>
    /// <param name="operationResult"></param>
    /// <returns></returns>
    public async Task<ErrorOr<bool>> SavePlateResult(OperationResults operationResult, CancellationToken cancellationToken)
    {
        await _context.AddAsync(operationResult, cancellationToken);

        var res = await _context.SaveChangesAsync(cancellationToken);

        if (res == 0)
        {
            return Errors.Common.Failure(ValidationErrorMessage.INVALID_DATA, ValidationErrorMessage.INVALID_DATA);
        }

        return res > 0;
    }

    /// <summary>
    /// Function to Save well results to the operation results table.
    /// </summary>
    /// <param name="operationResults"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<ErrorOr<bool>> SaveWellResult(List<WellMeasurement> operationResults, Dictionary<int, List<OperationDto>> operationsByScreenId, CancellationToken cancellationToken)
    {
        var screenIds = operationResults
            .Select(p => p.ScreenId)
            .Distinct()
            .ToList();

        // Modify the dual FI records
        operationResults = ModifyDualFIRecords(operationResults, operationsByScreenId);

        List<WellMeasurement> existingRecords = new List<WellMeasurement>();
        // Load existing records into cache only if we haven't loaded this screenId before
        if (screenIds.Where(screenId => !_sharedConnectionState.SavedWellMeasurementKeysByScreenId.TryGetValue(screenId, out _)).ToList().Any())
        {
            existingRecords = await _context.well_measurement
                .Where(wm => screenIds.Contains(wm.ScreenId))
                .ToListAsync(cancellationToken);
        }

        // Add existing records to the cache
        existingRecords.ForEach(record =>
        {
            var screenCache = _sharedConnectionState.SavedWellMeasurementKeysByScreenId.GetOrAdd(record.ScreenId, _ => new ConcurrentDictionary<string, byte>());
            screenCache.TryAdd(GenerateWellMeasurementKey(record), 0);
        });

        // Get only new records (not already in cache)
        var newRecords = operationResults.Where(record => {
            var screenCache = _sharedConnectionState.SavedWellMeasurementKeysByScreenId.GetOrAdd(record.ScreenId, _ => new ConcurrentDictionary<string, byte>());
            return screenCache.TryAdd(GenerateWellMeasurementKey(record), 0);
        }).ToList();

        if (newRecords.Count == 0)
        {
            return true; // No new records to save
        }

        try
        {
            // Add all new records in database
            await _context.AddRangeAsync(newRecords, cancellationToken);
            var res = await _context.SaveChangesAsync(cancellationToken);

            return res > 0
                ? true
                : Errors.Common.Failure(
                      ValidationErrorMessage.INVALID_DATA,
                      ValidationErrorMessage.INVALID_DATA
                  );
        }
        catch (Exception ex)
        {
            // If saving fails, remove the records from cache
            foreach (var record in newRecords)
            {
                if (_sharedConnectionState.SavedWellMeasurementKeysByScreenId.TryGetValue(record.ScreenId, out var screenCache))
                {
                    screenCache.TryRemove(GenerateWellMeasurementKey(record), out _);
                }
            }
            return Errors.Common.Failure("Failed to save well measurements", ex.Message);
        }
    }

    public async Task<ErrorOr<List<WellMeasurement>>> FetchMultipleMeasurement(
       int screenId,
       List<int> operationIds,
       int? iteration,
       CancellationToken cancellationToken)
    {
        var query = _context.well_measurement
            .Where(w => w.ScreenId == screenId)
            .OrderBy(w => w.OperationId)
            .ThenBy(w => w.Iteration)
            .AsQueryable();

        if (iteration.HasValue && iteration > 0)
        {
            query = query.Where(w => w.Iteration == iteration);
        }

        if (operationIds is not null && operationIds.Count > 0)
        {
            query = query.Where(w => operationIds.Contains(w.OperationId));
        }

        var multipleMeasurements = await query.ToListAsync(cancellationToken);

        if (multipleMeasurements.Count() == 0)
        {
            return Errors.Common.NotFound(ValidationErrorMessage.WELL_MEASUREMENT_RESULT_ISSUE_CODE, ValidationErrorMessage.WELL_MEASUREMENT_RESULT_ISSUE);
        }

        return multipleMeasurements;
    }

    /// <summary>
    /// Excludes or re-includes wells for the specific well measurements by setting IsExcluded = true / false.
    /// </summary>
    /// <param name="wellMeasurementIds">The list of well measurement ids to be excluded / re-included.</param>
    /// <returns>
    /// An <see cref="ErrorOr{Boolean}"/> which:
    /// - Returns true if the well(s) were successfully updated, false otherwise.
    /// </returns>
    public async Task<ErrorOr<bool>> UpdateWellMeasurementsExclusion(List<int> wellMeasurementIds, bool isExcluded, CancellationToken cancellationToken)
    {
        int affected = await _context.well_measurement
            .Where(w => wellMeasurementIds.Contains(w.Id))
            .ExecuteUpdateAsync(
                updates => updates.SetProperty(well => well.IsExcluded, isExcluded),
                cancellationToken);

        return affected > 0;
    }

    /// <summary>
    /// Updates the OperationIds for well measurements based on old/new operation ID mappings.
    /// </summary>
    /// <param name="screenId">The screen ID to filter well measurements.</param>
    /// <param name="operationIdMappings">Dictionary mapping old operation IDs to new operation IDs.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>
    /// An <see cref="ErrorOr{Boolean}"/> which:
    /// - Returns true once the operation IDs were updated.
    /// </returns>
    public async Task<ErrorOr<bool>> SyncWellMeasurementsWithOperations(int screenId, Dictionary<int, int> operationIdMappings, CancellationToken cancellationToken)
    {
        foreach (var mapping in operationIdMappings)
        {
            int oldOperationId = mapping.Key;
            int newOperationId = mapping.Value;

            // Update well measurements for this screen and old operation ID
            await _context.well_measurement
                .Where(w => w.ScreenId == screenId && w.OperationId == oldOperationId)
                .ExecuteUpdateAsync(
                    updates => updates.SetProperty(well => well.OperationId, newOperationId),
                    cancellationToken);
        }

        return true;
    }

    public async Task<ErrorOr<List<Screen>>> FetchScreenDataAsync(List<int> screenIds, CancellationToken cancellationToken)
    {
        return await _context.screen
            .Include(s => s.Protocol)
            .ThenInclude(p => p.Operations)
            .Where(s => screenIds.Contains(s.Id))
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Modifies dual FI records whose operation id encodes the operation id and the channel index
    /// (operationId * 10 + channel index), restoring the operation id and setting channel and wavelengths.
    /// </summary>
    /// <param name="wellResults">The list of well results to potentially modify.</param>
    /// <param name="operationsByScreenId">Dictionary mapping screen IDs to their operations.</param>
    /// <returns>The modified list of well results with corrected operation IDs and channel assignments.</returns>
    private List<WellMeasurement> ModifyDualFIRecords(List<WellMeasurement> wellResults, Dictionary<int, List<OperationDto>> operationsByScreenId)
    {
        foreach (WellMeasurement wellResult in wellResults)
        {
            if (!operationsByScreenId.TryGetValue(wellResult.ScreenId, out List<OperationDto>? operations))
            {
                continue;
            }

            int transformedId = wellResult.OperationId / 10;
            int channelIndex = wellResult.OperationId % 10;

            // Find corresponding measurement operation
            MeasurementOperationDto? measurementOperation = FindMeasurementOperation(operations, wellResult.OperationId, transformedId);

            if (measurementOperation?.MeasurementType.Value is not MeasurementType type ||
                measurementOperation.FilterModule.Value is not FilterModule filterModule ||
                !HelperFunctions.IsDualFIMeasurement(type))
            {
                continue;
            }

            // Get wavelengths
            double[] excitations = GetExcitationWavelengths(type, filterModule);
            double[] emissions = GetEmissionWavelengths(type, filterModule);

            // Update record: fix OperationId and Channel (+1 for one-based channels)
            wellResult.OperationId = transformedId;
            wellResult.Disc ??= new OperationResultDiscDto();
            wellResult.Disc.W = emissions.ElementAtOrDefault(channelIndex);
            wellResult.Disc.exw = excitations.ElementAtOrDefault(channelIndex);
            wellResult.Disc.Channel = channelIndex + 1;
        }

        return wellResults;
    }

    /// <summary>
    /// Finds a measurement operation by its transformed ID or original ID.
    /// </summary>
    /// <param name="operations">List of operations to search in.</param>
    /// <param name="originalId">The original operation ID from the well measurement.</param>
    /// <param name="transformedId">The transformed operation ID (originalId / 10).</param>
    /// <returns>The matching MeasurementOperationDto or null if not found.</returns>
    private MeasurementOperationDto FindMeasurementOperation(List<OperationDto> operations, int originalId, int transformedId)
    {
        var operation = operations.FirstOrDefault(op =>
            op.Attributes.Value is MeasurementOperationDto measurementOperation &&
            ((op.Id.Value == transformedId && measurementOperation.MeasurementType.Value.IsDualFIMeasurement()) ||
             op.Id.Value == originalId));

        return operation?.Attributes.Value as MeasurementOperationDto;
    }

    /// <summary>
    /// Gets excitation wavelengths for a dual FI measurement type.
    /// </summary>
    /// <param name="type">The measurement type.</param>
    /// <param name="filterModule">The optical filter configuration.</param>
    /// <returns>Array of excitation wavelengths.</returns>
    private double[] GetExcitationWavelengths(MeasurementType type, FilterModule filterModule)
    {
        double ex1 = filterModule.Excitation.Value?.CentralWavelength.Value ?? 0;
        double ex2 = filterModule.Excitation2.Value?.CentralWavelength.Value ?? 0;

        return type switch
        {
            MeasurementType.DUAL_EMISSION_SEQUENTIAL or MeasurementType.DUAL_EMISSION_SIMULTANEOUS => new double[] { ex1, ex1 },
            MeasurementType.DUAL_EXCITATION_SEQUENTIAL or MeasurementType.DUAL_EXCITATION_SIMULTANEOUS or
            MeasurementType.DUAL_ALL_SEQUENTIAL or MeasurementType.DUAL_ALL_SIMULTANEOUS => new double[] { ex1, ex2 },
            _ => Array.Empty<double>()
        };
    }

    /// <summary>
    /// Gets emission wavelengths for a dual FI measurement type.
    /// </summary>
    /// <param name="type">The measurement type.</param>
    /// <param name="filterModule">The optical filter configuration.</param>
    /// <returns>Array of emission wavelengths.</returns>
    private double[] GetEmissionWavelengths(MeasurementType type, FilterModule filterModule)
    {
        double em1 = filterModule.Emission.Value?.CentralWavelength.Value ?? 0;
        double em2 = filterModule.Emission2.Value?.CentralWavelength.Value ?? 0;

        return type switch
        {
            MeasurementType.DUAL_EXCITATION_SEQUENTIAL or MeasurementType.DUAL_EXCITATION_SIMULTANEOUS => new double[] { em1, em1 },
            MeasurementType.DUAL_EMISSION_SEQUENTIAL or MeasurementType.DUAL_EMISSION_SIMULTANEOUS or
            MeasurementType.DUAL_ALL_SEQUENTIAL or MeasurementType.DUAL_ALL_SIMULTANEOUS => new double[] { em1, em2 },
            _ => Array.Empty<double>()
        };
    }

    /// <summary>
    /// Generates a unique key for a well measurement record to track duplicates in the cache.
    /// </summary>
    /// <param name="wm">The well measurement record to generate a key for.</param>
    /// <returns>A unique string key representing the measurement.</returns>
    internal static string GenerateWellMeasurementKey(WellMeasurement wm)
    {
        return string.Join("_",
            wm.ScreenId,
            wm.OperationId,
            wm.Iteration,
            wm.TimeStamp,
            wm.Result,
            wm.WellX,
            wm.WellY,
            wm.ScanX,
            wm.ScanY,
            wm.SignalRef,
            wm.Disc?.W,
            wm.Disc?.exw,
            wm.Disc?.Channel
        );
    }
}
