/*
 * Runs data seeding for mirrors, optical filters, plate types and protocols on request, but only
 * when the EnableSeeding configuration value is true. Each category is seeded unless its query
 * flag is set to false.
 */
using BRITELIX.BusinessLogic.IWebBridge;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace BRITELIX.API.Controllers;

[Route("web/seed")]
[Authorize(Policy = "AdministratorOrStandard")]

public class SeedingController : Controller
{
    private readonly ISeedingWebBridge _seedingWebBridge;
    private readonly IConfiguration _configuration;

    public SeedingController(ISeedingWebBridge seedingWebBridge, IConfiguration configuration)
    {
        _seedingWebBridge = seedingWebBridge;
        _configuration = configuration;
    }

    [HttpPost("")]

    public async Task<ActionResult<bool>> SeedData(
        [FromQuery] bool seedMirrorData = true,
        [FromQuery] bool seedOpticalFilterData = true,
        [FromQuery] bool seedPlateTypesData = true,
        [FromQuery] bool seedProtocolData = true)
    {
        // Convert.ToBoolean treats a missing setting as false and throws FormatException for any
        // text other than true or false, in any letter case.
        if (Convert.ToBoolean(_configuration["EnableSeeding"]))
        {
            var result = await _seedingWebBridge.SeedData(
                seedMirrorData,
                seedOpticalFilterData,
                seedPlateTypesData,
                seedProtocolData);
            return Ok(result);
        }
        else
        {
            // When seeding is disabled, the action still answers 200, with false as the body.
            return Ok(false);
        }
    }
}
