/*
 * Exposes HTTP endpoints under web/screens, restricted to the AdministratorOrStandard policy, for
 * saving, fetching, listing, updating, aborting and deleting screens, editing their calculations,
 * evaluating results and toggling well measurement outliers. Each action hands its input to the
 * injected screen bridge and turns the returned ErrorOr result into either 200 with the value or a
 * problem response built from the error list. Save, fetch and calculation edits also call
 * MapOperationsAndCalculationsToJson on the returned protocol before the response is built, so the
 * serialized result carries that mapping.
 */
using System.Threading;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using Microsoft.AspNetCore.Mvc;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.API.Profiles;
using Microsoft.AspNetCore.Authorization;

namespace BRITELIX.API.Controllers;

[Route("web/screens/")]
[Authorize(Policy = "AdministratorOrStandard")]
public class ScreenController : ApiController
{
    private readonly IScreenWebBridge _screenWebBridge;

    public ScreenController(IScreenWebBridge screenWebBridge)
    {
        _screenWebBridge = screenWebBridge;
    }

    [HttpPost("")]
    public async Task<IActionResult> SaveScreen([FromBody] ScreenDto screenDto, CancellationToken cancellationToken)
    {
        // A missing body or protocol stops the request before the bridge is called, answering with
        // status 500 and a fixed message.
        if (screenDto == null || screenDto.Protocol == null)
        {
            return StatusCode(500, "An error occurred while processing your request.");
        }

        var response = await _screenWebBridge.SaveScreen(screenDto, cancellationToken);

        // Null-conditional access means nothing is mapped when the value or its protocol is null.
        response.Value?.Protocol?.MapOperationsAndCalculationsToJson();

        return response.Match(
            response => Ok(response),
                errors => Problem(errors));
    }

    [HttpGet("{id}")]
    public async Task<IActionResult> FetchScreen(int id, CancellationToken cancellationToken)
    {
        var queryParams = Request.Query;
        // Only the presence of the key counts: both ?includeResults and ?includeResults=false turn
        // results on.
        var includeResults = queryParams.ContainsKey("includeResults");

        var response = await _screenWebBridge.FetchScreen(id, includeResults, cancellationToken);

        response.Value?.Protocol?.MapOperationsAndCalculationsToJson();

        return response.Match(
            response => Ok(response),
            errors => Problem(errors));
    }

    [HttpGet]
    [ServiceFilter(typeof(FilterActionFilter))]
    [Route("")]
    public async Task<IActionResult> FetchScreenList(
        FetchListQuery filters,
        CancellationToken cancellationToken)
    {

        var response = await _screenWebBridge.FetchScreenList(filters, cancellationToken);

        return response.Match(
            response => Ok(response),
            errors => Problem(errors));
    }


    [HttpPost("delete-screens")]
    public async Task<IActionResult> DeleteScreen([FromBody] ScreenIdListDto Ids, CancellationToken cancellationToken)
    {

        var response = await _screenWebBridge.DeleteScreen(Ids, cancellationToken);

        return response.Match(
            response => Ok(response),
            errors => Problem(errors));
    }

    [HttpPatch("")]

    public async Task<IActionResult> UpdateScreen([FromBody] ScreenDto updateScreenDto, CancellationToken cancellationToken)
    {

        var response = await _screenWebBridge.UpdateScreen(updateScreenDto, cancellationToken);

        return response.Match(
            response => Ok(response),
            errors => Problem(errors));
    }

    [HttpPatch("abort-screen/{id}")]

    public async Task<IActionResult> AbortScreen(int id, CancellationToken cancellationToken)
    {

        var response = await _screenWebBridge.AbortScreen(id, cancellationToken);

        return response.Match(
            response => Ok(response),
            errors => Problem(errors));
    }

    [HttpGet("{screenId}/evaluations")]
    public async Task<IActionResult> GetEvaluation(int screenId, [FromQuery] Guid calculationId, CancellationToken cancellationToken)
    {
        var response = await _screenWebBridge.Evaluate(screenId, calculationId, cancellationToken);

        return response.Match<IActionResult>(
            response => Ok(response),
            errors => Problem(errors));
    }

    // Add, Update, or Delete calculations for a screen
    [HttpPatch("{screenId}/edit-calculations")]
    public async Task<IActionResult> ReConfigureCalculations(int screenId, [FromBody] ProtocolDto protocolDto, CancellationToken cancellationToken)
    {
        // Validation uses patch mode at the calculations step. On failure, the first validation
        // message is returned as 400, or a fixed message is returned when the body is null or no
        // message exists.
        if (protocolDto == null || !protocolDto.IsValid(Entities.EnumTypes.WorkFlowMode.Patch, Entities.EnumTypes.ProtocolStep.CALCULATIONS))
        {
            string? errorMessage = protocolDto?.ValidationResult()?.Errors.FirstOrDefault()?.ErrorMessage;
            errorMessage ??= "An error occurred while processing your request.";

            return BadRequest(errorMessage);
        }

        var response = await _screenWebBridge.ReConfigureCalculations(screenId, protocolDto, cancellationToken);

        response.Value?.Protocol?.MapOperationsAndCalculationsToJson();

        return response.Match(
            response => Ok(response),
            errors => Problem(errors));
    }

    // Operations to Exclude well measurements from calculations
    [HttpPatch("{screenId}/outliers")]
    public async Task<IActionResult> UpdateWellMeasurementsExclusion(
        int screenId,
        [FromQuery] bool isExcluded,
        [FromBody] ToggleOutlierRequestDto outlierRequestDto,
        CancellationToken cancellationToken)
    {
        // isExcluded comes from the query string and applies to every id in the body, so one
        // request marks a whole set of well measurements as either excluded or included.
        var response = await _screenWebBridge.UpdateWellMeasurementsExclusion(screenId, isExcluded, outlierRequestDto.WellMeasurementIds, cancellationToken);

        return response.Match<IActionResult>(
            response => Ok(response),
                errors => Problem(errors));
    }
}
