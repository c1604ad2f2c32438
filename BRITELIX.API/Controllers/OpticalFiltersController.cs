using AutoMapper;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ErrorOr;

namespace BRITELIX.API.Controllers;

/// <summary>
/// The prefix here is only "web/", so each action's own route supplies the resource segment, giving
/// "web/optical-filters".
/// </summary>
[Route("web/")]
[Authorize(Policy = "AdministratorOrStandard")]
public class OpticalFilterController : ApiController
{
    private readonly IOpticalFilterWebBridge _opticalFilterWebBridge;
    public OpticalFilterController(IOpticalFilterWebBridge opticalFiltereWebBridge, IMapper mapper)
    {
        _opticalFilterWebBridge = opticalFiltereWebBridge;
    }

    /// <summary>
    /// Fetches a list of existing optical filters.
    /// </summary>
    /// <param name="cancellationToken">The token that can be used to cancel the operation.</param>
    /// <returns>
    ///     - 200 - Success. Returns a list of Optical filter DTOs representing the existing optical filters,
    ///     - 500 - Internal Server Error.
    /// </returns>
    [HttpGet]
    [Route("optical-filters")]
    public async Task<IActionResult> GetAllOpticalFilters(CancellationToken cancellationToken)
    {
        ErrorOr<List<OpticalFilterDto>> result = await _opticalFilterWebBridge.GetAllOpticalFilters(cancellationToken);
        // On success the list is returned with 200 even when it holds no filters. Any errors are
        // passed to Problem unchanged.
        return result.Match(response => Ok(response), errors => Problem(errors));
    }
}
