/*
 * Exposes plate-type endpoints under web/plate-types/ to administrator or standard users. Each
 * action passes its arguments to the injected plate-type web bridge and turns the ErrorOr result
 * into 200 with the value or a problem response built from the errors. Save and patch bodies are
 * first checked by the DTO's own validation for their workflow mode, and a failed check returns
 * 400 before the bridge is reached. The list endpoint switches to a single lookup by name and well
 * counts when a name is given.
 */
using ErrorOr;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.EnumTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace BRITELIX.API.Controllers;

[Route("web/plate-types/")]
[Authorize(Policy = "AdministratorOrStandard")]
public class PlateTypeController : ApiController
{
    private readonly IPlateTypeWebBridge _plateTypeWebBridge;
    public PlateTypeController(IPlateTypeWebBridge plateTypeWebBridge)
    {
        _plateTypeWebBridge = plateTypeWebBridge;
    }



    /// <summary>
    /// The route token is spelled platetypeId but still binds to plateTypeId, because ASP.NET Core
    /// matches route values to parameters without regard to case.
    /// </summary>
    [HttpGet]
    [Route("{platetypeId}")]
    public async Task<IActionResult> GetPlateType(Guid plateTypeId, CancellationToken cancellationToken)
    {
        ErrorOr<PlateTypeDto> result = await _plateTypeWebBridge.GetPlateType(plateTypeId, cancellationToken);
        return result.Match(response => Ok(response), errors => Problem(errors));
    }


    [HttpGet]
    [Route("")]
    public async Task<IActionResult> GetAllPlateTypes([FromQuery] bool omitServiceTypes, [FromQuery] string name, [FromQuery] int wellsX, [FromQuery] int wellsY, CancellationToken cancellationToken)
    {
        // Any name that is not null, empty or whitespace takes the lookup path and ignores
        // omitServiceTypes; wellsX and wellsY default to 0 when absent, so name=A with wellsX=12
        // and wellsY=8 returns one PlateTypeDto rather than a summary list.
        if(!(String.IsNullOrWhiteSpace(name)))
        {
            ErrorOr<PlateTypeDto> responseWithName = await _plateTypeWebBridge.FetchPlateTypeByNameAndWells(name, wellsX, wellsY, cancellationToken);
            return responseWithName.Match(response => Ok(response), errors => Problem(errors));
        }
        
        ErrorOr<List<PlateTypeSummaryDto>> result = await _plateTypeWebBridge.GetAllPlateTypesSummary(omitServiceTypes, cancellationToken);
        return result.Match(response => Ok(response), errors => Problem(errors));
    }

    [HttpPost]
    [Route("")]
    public async Task<IActionResult> SavePlateType([FromBody] PlateTypeDto plateTypeDto, CancellationToken cancellationToken)
    {
        //Api Specific Validations
        if ((plateTypeDto is null || !plateTypeDto.IsValid(WorkFlowMode.Save)))
        {
            // For a null body the null-conditional hands null to BadRequest, so the 400 carries no
            // validation result.
            return BadRequest(plateTypeDto?.ValidationResult());
        }
        ErrorOr<PlateTypeDto> result = await _plateTypeWebBridge.SavePlateType(plateTypeDto, cancellationToken);
        return result.Match(response => Ok(response), errors => Problem(errors));
    }


    /// <summary>
    ///  This Api Fetches protocol count based on List of PlateType Ids
    /// </summary>
    /// <param name="list"> List of PlateType Ids</param>
    /// <param name="cancellationToken"></param>
    /// <returns>ProtocolCount list  based on PlateType Id list</returns>
    [HttpGet]
    [Route("protocol-count")]
    public async Task<IActionResult> FetchProtocolCount([FromQuery] Guid[] list, CancellationToken cancellationToken)
    {
        // Ids arrive as repeated query values, for example ?list=a&list=b, and the bridge's nested
        // list is returned unchanged.
        ErrorOr<List<List<dynamic>>> result = await _plateTypeWebBridge.FetchProtocolCount(list, cancellationToken);
        return result.Match(response => Ok(response), errors => Problem(errors));
    }

    [HttpDelete]
    [Route("")]
    public async Task<IActionResult> DeletePlateType([FromBody] Guid?[] plateTypes, CancellationToken cancellationToken)
    {
        // The ids come from the request body and may contain null entries; the array goes to the
        // bridge as received.
        ErrorOr<bool> result = await _plateTypeWebBridge.DeletePlateTypes(plateTypes, cancellationToken);
        return result.Match(response => Ok(response), errors => Problem(errors));
    }

    [HttpPatch]
    [Route("{platetypeId}")]
    public async Task<IActionResult> UpdatePlateType(Guid plateTypeId, [FromBody] PlateTypeDto plateTypeDto, CancellationToken cancellationToken)
    {
        //Api Specific Validations
        if ((plateTypeDto is null || !plateTypeDto.IsValid(WorkFlowMode.Patch)))
        {
            return BadRequest(plateTypeDto?.ValidationResult());
        }
        // The id is taken from the route and passed alongside the body, not read from the body.
        ErrorOr<bool> result = await _plateTypeWebBridge.UpdatePlateType(plateTypeId, plateTypeDto, cancellationToken);
        return result.Match(response => Ok(response), errors => Problem(errors));
    }


}
