using ErrorOr;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities.Dtos.UIMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json.Nodes;

namespace BRITELIX.API.Controllers
{
    /// <summary>
    /// Action routes are relative to "web/Operations/". The empty route on SaveOperation makes the
    /// POST target that prefix itself.
    /// </summary>
    [Route("web/Operations/")]
    [Authorize(Policy = "AdministratorOrStandard")]
    public class OperationController : ApiController
    {
        private readonly IOperationWebBridge _operationWebBridge;
        public OperationController(IOperationWebBridge operationWebBridge)
        {
            _operationWebBridge = operationWebBridge;
        }

        /* =================================================================================================================
            Public calls
        ================================================================================================================= */

        /// <summary>
        /// Create a new Protocol operation Or update the existing operation based on user selection
        /// </summary>
        /// <param name="jsonOperationData">Operation Definition details as per user selection send as Json</param>
        /// <param name="protocolId">Protocol id</param>
        /// <param name="cancellationToken">task cancellation token</param>
        /// <returns>the saved Operation</returns>
        [HttpPost]
        [Route("")]
        public async Task<IActionResult> SaveOperation([FromBody] JsonObject jsonOperationData, [FromQuery] Guid protocolId, CancellationToken cancellationToken)
        {
            // check for null reference and update to have reference to normal object.
            var operation = OperationJsonMapper.JsonOperationDataToDto(jsonOperationData);
            // A null result means the posted JSON could not be mapped to an operation. The request
            // stops here with 400, and the bridge is never called.
            if (operation is null)
            {
                return BadRequest("Invalid Calculation");
            }

            ErrorOr<Entities.Dtos.OperationDto> result = await _operationWebBridge.SaveOperation(operation, protocolId, cancellationToken);

            // check for any errors and cascade to user from lower layer
            if (result.IsError)
            {
                // The bridge's errors reach Problem unchanged, so the response status comes from
                // that error list rather than being chosen here.
                return Problem(result.Errors);
            }

            //convert operation object to json for the UI
            JsonObject jsonOperationObject = OperationJsonMapper.OperationDtoToJson(result.Value);     
            // The body is rebuilt from the DTO the bridge returned, not from the posted JSON. It
            // reflects the saved state.
            return Ok(jsonOperationObject);
        }

        /// <summary>
        /// Delete Operation based on operationId
        /// </summary>
        /// <param name="operationId">Operation Id</param>
        /// <param name="cancellationToken">task cancellation token</param>
        /// <returns>IActionResult</returns>
        [HttpDelete]
        [Route("{operationId}")]
        public async Task<IActionResult> DeleteOperation(int operationId, [FromQuery] Guid protocolId, CancellationToken cancellationToken)
        {
            ErrorOr<bool> result = await _operationWebBridge.DeleteOperation(operationId, protocolId, cancellationToken);
            // Match runs exactly one branch: the bool on success, otherwise the whole error list.
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// Update operation association based on operation and parent operation id
        /// </summary>
        /// <param name="operationId">Operation Id</param>
        /// <param name="parentOperationId">Parent Operation Id</param>
        /// <param name="cancellationToken">task cancellation token</param>
        /// <returns>IActionResult</returns>
        [HttpPatch]
        [Route("{operationId}/association")]
        public async Task<IActionResult> UpdateAssociation(int operationId, [FromQuery] int? parentOperationId, [FromQuery] Guid? protocolId, CancellationToken cancellationToken)
        {
            // parentOperationId and protocolId are nullable, so either may be left out of the
            // query; null is then passed through to the bridge as is.
            ErrorOr<bool> result = await _operationWebBridge.UpdateAssociation(operationId, parentOperationId, protocolId, cancellationToken);
            return result.Match(response => Ok(response), errors => Problem(errors));
        }
    }
}
