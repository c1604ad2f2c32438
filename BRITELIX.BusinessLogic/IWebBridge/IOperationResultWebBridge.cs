/*
 * Declares asynchronous, cancellable calls that save plate-level and well-level measurement
 * results and fetch well measurements. Each call returns ErrorOr, which holds either the value or
 * errors.
 */
using ErrorOr;
using BRITELIX.Entities.Dtos;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.BusinessLogic.IWebBridge;

public interface IOperationResultWebBridge
{
    Task<ErrorOr<bool>> SavePlateResult(
      PlateMeasurementDto operationResultDto, CancellationToken cancellationToken);

    Task<ErrorOr<bool>> SaveWellResult(List<OperationResultDto> operationResultDto, CancellationToken cancellationToken);

    /// <summary>
    /// Takes the iteration as nullable, so callers may omit it.
    /// </summary>
    Task<ErrorOr<List<WellMeasurementDto>>> FetchMultipleMeasurement(int screenId,
        List<int> operationIds, int? iteration, CancellationToken cancellationToken);
}
