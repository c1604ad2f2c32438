using System;
using System.Threading;
using System.Threading.Tasks;
using ErrorOr;
using Microsoft.AspNetCore.Mvc;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Exports;
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.BusinessLogic.IWebBridge;

/// <summary>
/// Both operations take the id of the containing protocol alongside the calculation data. Results
/// come back as ErrorOr values, so callers must check for errors before reading the saved
/// calculation or the delete flag.
/// </summary>
public interface ICalculationWebBridge
{
    /// <summary>
    /// Method responsible for saving calculation
    /// </summary>
    /// <param name="protocolId">Containing protocol id</param>
    /// <param name="calculationDto">Saving calculation</param>
    /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
    /// <returns>Saved calculation</returns>
    Task<ErrorOr<CalculationDto>> SaveCalculation(Guid protocolId, CalculationDto calculationDto, CancellationToken cancellationToken);

    /// <summary>
    /// Method responsible for deleting calculation
    /// </summary>
    /// <param name="calculationId">Deleted calculation id</param>
    /// <param name="protocolId">Containing protocol id</param>
    /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
    /// <returns>Boolean</returns>
    Task<ErrorOr<bool>> DeleteCalculation(Guid calculationId, Guid protocolId, CancellationToken cancellationToken);
}
