/*
 * Saves and deletes calculations for a protocol under web/calculations for the
 * administrator-or-standard policy. Requests go to the calculation web bridge, and bridge errors
 * become problem responses through the base controller.
 */
using ErrorOr;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities.Constants;
using BRITELIX.Entities.Dtos.UIMapper;

namespace BRITELIX.API.Controllers
{
    [Route("web/calculations/")]
    [Authorize(Policy = nameof(UserRole.AdministratorOrStandard))]
    public class CalculationController : ApiController
    {
        private readonly ICalculationWebBridge _calculationWebBridge;

        public CalculationController(ICalculationWebBridge calculationWebBridge)
        {
            _calculationWebBridge = calculationWebBridge;
        }
        
        /// <summary>
        /// protocolId is not part of the route template, so it is bound from other request values
        /// such as the query string.
        /// </summary>
        [HttpPost]
        [Route("")]
        public async Task<IActionResult> SaveCalculation(Guid protocolId, [FromBody] System.Text.Json.Nodes.JsonObject calculationData, CancellationToken cancellationToken)
        {
            // The body is taken as a raw JsonObject and converted by the mapper; a null result
            // ends in a plain-text 400 rather than a problem response.
            var parsedCalculationData = CalculationJsonMapper.JsonCalculationDataToDto(calculationData);
            if (parsedCalculationData is null)
            {
                return BadRequest("Invalid Calculation");
            }
            
            ErrorOr<Entities.Dtos.Calculations.CalculationDto> resp = await _calculationWebBridge.SaveCalculation(protocolId, parsedCalculationData, cancellationToken);

            if (resp.IsError)
            {
                return Problem(resp.Errors);
            }

            // The saved DTO is converted back to JSON by the same mapper and returned with 200.
            return Ok(CalculationJsonMapper.CalculationDtoToJson(resp.Value));
        }
        
        [HttpDelete]
        [Route("{calculationId:guid}")]
        public async Task<IActionResult> DeleteCalculation(Guid calculationId,[FromQuery] Guid protocolId, CancellationToken cancellationToken)
        {
            // The calculation id comes from the route, where it must parse as a Guid to match, and
            // the protocol id comes from the query; success returns the bridge's boolean as the
            // body.
            ErrorOr<bool> resp = await _calculationWebBridge.DeleteCalculation(calculationId, protocolId, cancellationToken);

            return resp.Match(response => Ok(response), errors => Problem(errors));
        }
    }
}
