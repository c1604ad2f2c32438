/*
 * Declares screen calls that save a screen, fetch one (optionally with its results) or a paged
 * list, delete, update and abort screens. They also evaluate calculations, reconfigure
 * calculations from a protocol, and set the exclusion of well measurements. All calls are
 * asynchronous, and all but EvaluateCalculationAsync take a cancellation token and return ErrorOr.
 */
using ErrorOr;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Pagination;
using BRITELIX.Entities.EnumTypes;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.BusinessLogic.IWebBridge;

public interface IScreenWebBridge
{
    Task<ErrorOr<ScreenDto>> SaveScreen(ScreenDto screenDto, CancellationToken cancellationToken);

    Task<ErrorOr<ScreenDto>> FetchScreen(int screenId, bool includeResults, CancellationToken cancellationToken);

    Task<ErrorOr<PaginatedListDto<ScreenResultListDto>>> FetchScreenList(FetchListQuery filter, CancellationToken cancellationToken);

    Task<ErrorOr<bool>> DeleteScreen(ScreenIdListDto screenIds, CancellationToken cancellationToken);

    Task<ErrorOr<bool>> UpdateScreen(ScreenDto updateScreenDto, CancellationToken cancellationToken);

    /// <summary>
    /// Evaluate works from a screen id and a calculation id. EvaluateCalculationAsync below takes
    /// full DTOs, returns a bare object without ErrorOr and cannot be cancelled.
    /// </summary>
    Task<ErrorOr<object>> Evaluate(int screenId,
        Guid calculationId,
        CancellationToken cancellationToken);

    Task<object> EvaluateCalculationAsync(ScreenDto screen, CalculationDto calculation);

    Task<ErrorOr<bool>> AbortScreen(int screenId, CancellationToken cancellationToken);

    Task<ErrorOr<ScreenDto>> ReConfigureCalculations(int screenId, ProtocolDto protocolDto, CancellationToken cancellationToken);

    /// <summary>
    /// Takes a single isExcluded flag for the whole list of well measurement ids.
    /// </summary>
    Task<ErrorOr<bool>> UpdateWellMeasurementsExclusion(int screenId,
        bool isExcluded,
        List<int> wellMeasurementId,
        CancellationToken cancellationToken);
}
