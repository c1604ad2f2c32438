using ErrorOr;
using BRITELIX.API.Profiles;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Pagination;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace BRITELIX.API.Controllers
{
    [Route("web/protocols/")]
    [Authorize(Policy = "AdministratorOrStandard")]
    public class ProtocolController : ApiController
    {
        private readonly IProtocolWebBridge _protocolWebBridge;
        public ProtocolController(IProtocolWebBridge protocolWebBridge)
        {
            _protocolWebBridge = protocolWebBridge;
        }

        /// <summary>
        /// Fetch latest version of existing protocol by Id
        /// </summary>
        /// <param name="protocolId">Protocol identifier by GUID</param>
        /// <param name="cancellationToken">The token that can be used to cancel the operation.</param>
        /// <returns>
        ///     Success. Returns the fetched protocol details for the latest version
        ///     Validation error. Returns a list of validation errors if the Protocol does not exists in FetchLatestVersion or ValidateModifiedFor
        ///     - 500 - Internal Server Error.
        /// </returns>
        [HttpGet]
        [Route("{protocolId}/latest-version")]
        public async Task<IActionResult> FetchLatestVersion([FromRoute] Guid protocolId, CancellationToken cancellationToken)
        {
            ErrorOr<ProtocolDto> result = await _protocolWebBridge.FetchLatestVersion(protocolId, cancellationToken);
            if (!result.IsError)
            {
                if (result.Value?.ValidationResult() != null)
                {
                    if (result.Value?.ValidationResult()?.Errors.Count > 0)
                    {
                        return BadRequest(result.Value?.ValidationResult());
                    }
                }
                result.Value?.MapOperationsAndCalculationsToJson();
            }
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// Get Unique Protocol By Id
        /// </summary>
        /// <param name="protocolId">Protocol identification</param>
        /// <param name="cancellationToken">The token that can be used to cancel the operation.</param>
        /// <returns>
        ///     success for fetching unique Protocol with plate number and latest version created after current modified date
        ///     
        ///     Validation error. Returns a list of validation errors if the parameters do not meet the specified criteria.
        ///     - 400 - Bad Request.
        ///     - 500 - Internal Server Error.
        /// </returns>
        [HttpGet]
        [Route("{protocolId}")]
        public async Task<IActionResult> GetProtocol(Guid protocolId, CancellationToken cancellationToken)
        {
            ErrorOr<ProtocolDto> result = await _protocolWebBridge.GetProtocol(protocolId, true, cancellationToken);
            if (!result.IsError)
            {
                result.Value?.MapOperationsAndCalculationsToJson();
            }
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// Responsible for Displaying Paginated List of Protocols along with the Search, FilterBy, SortBy criterias. 
        /// </summary>
        /// <param name="filters"> object holding the Search, FilterBy, SortBy, PageNumber, and PageSize details </param>
        /// <returns>
        ///     - success for Paginated List of Protocols Filtered, Sorted, For the given search criteria, and PageNumber and PageSize
        ///     
        ///     Validation error. Returns a list of validation errors if the FilterQuery does not meet the specified criteria, or no protocols are matched with the criteria.
        ///     - 400 - Bad Request.
        ///     - 500 - Internal Server Error.
        /// </returns>
        [HttpGet]
        [ServiceFilter(typeof(FilterActionFilter))]
        [Route("")]
        public async Task<IActionResult> GetAllProtocols(FetchListQuery filters, CancellationToken cancellationToken)
        {
            ErrorOr<PaginatedListDto<ProtocolListItemDto>> result = await _protocolWebBridge.GetAllProtocols(filters, cancellationToken);
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// Create a new Protocol
        /// </summary>
        /// <param name="protocolDto">Protocol Definition Details</param>
        /// <param name="cancellationToken">The token that can be used to cancel the operation.</param>
        /// <returns>
        ///     Success for inserting Protocol from first configuration step from UI with new protocol ID and Name
        ///     
        ///     Validation error. Returns a list of validation errors if the Protocol fails the basic validation: <see cref="Entities.Dtos.ProtocolDto.BasicValidationRules"/>
        ///     - 400 - Bad Request.
        ///     - 500 - Internal Server Error.
        /// </returns>
        [HttpPost]
        [Route("")]
        public async Task<IActionResult> SaveProtocol([FromBody] ProtocolDto protocolDto, CancellationToken cancellationToken)
        {
            //Api Specific Validations
            if ((protocolDto is null || !protocolDto.IsValid(Entities.EnumTypes.WorkFlowMode.Save,Entities.EnumTypes.ProtocolStep.GENERAL)))
            {
                return BadRequest(protocolDto?.ValidationResult());
            }
            ErrorOr<ProtocolDto> result = await _protocolWebBridge.SaveProtocol(protocolDto, cancellationToken);
            if (!result.IsError)
            {
                result.Value.MapOperationsAndCalculationsToJson();
            }
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// Update Protocol Definition
        /// </summary>
        /// <param name="protocolId">Protocol Id</param>
        /// <param name="updateProtocol">Modified Protocol Definition Details</param>
        /// <param name="configurationStep">Set this parameter to push save operations based on workflow step - Screen, Imaging, Treatment</param>
        /// <param name="cancellationToken">The token that can be used to cancel the operation.</param>
        /// <returns>
        ///     Success for Updating Existing Protocol. In this case already Protocol was inserted in the first Configuration Step          
        ///     
        ///     Validation error. Returns a list of validation errors if the Protocol fails the basic validation: <see cref="Entities.Dtos.ProtocolDto.BasicValidationRules"/>
        ///     - 400 - Bad Request.
        ///     - 500 - Internal Server Error.
        /// </returns>
        [HttpPatch]
        [Route("{protocolId}")]
        public async Task<IActionResult> UpdateProtocol(Guid protocolId, [FromBody] ProtocolDto updateProtocol, [FromQuery] Entities.EnumTypes.ProtocolStep configurationStep, CancellationToken cancellationToken)
        {
            //Api Specific Validations
            if ((updateProtocol is null || !updateProtocol.IsValid(Entities.EnumTypes.WorkFlowMode.Patch, configurationStep)))
            {
                if (updateProtocol?.ValidationResult()?.Errors.Count > 0)
                {
                    return BadRequest(updateProtocol?.ValidationResult()?.Errors[0].ErrorMessage);
                }
                return BadRequest("Invalid Request");
            }

            updateProtocol.MapFromJsonToOperationsAndCalculationDto();

            ErrorOr<bool> result = await _protocolWebBridge.UpdateProtocol(protocolId, updateProtocol, configurationStep, cancellationToken);
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// Update Protocol Operations Ordinal
        /// </summary>
        /// <param name="protocolId">Protocol Id</param>
        /// <param name="ordinalUpdateDto">List of Operation Id </param>
        /// <param name="cancellationToken">The token that can be used to cancel the operation.</param>
        [HttpPatch]
        [Route("{protocolId}/ordinals")]
        public async Task<IActionResult> UpdateSequenceOrdinals(Guid protocolId, [FromBody] OrdinalUpdateDto ordinalUpdateDto, CancellationToken cancellationToken)
        {
            ErrorOr<bool> result = await _protocolWebBridge.UpdateSequenceOrdinals(protocolId, ordinalUpdateDto, cancellationToken);
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// Check the protocol name is already exists in db or not
        /// </summary>
        /// <param name="name">Protocol name</param>
        /// <returns>
        /// - Success, If Protocol name is success
        /// - If Protocol Name Is de-active in database will be 404 status with error message
        /// - If Duplicate Protocol Name( Like 'check protocol name'/'check protocolname' ) exists In db Then Error Message will be Thrown
        /// - If Protocol Name exists in db with given protocol name then success
        /// - 500 - Internal Server Error.
        /// </returns>
        [HttpGet]
        [Route("validate")]
        public async Task<IActionResult> CheckProtocolNameExists([FromQuery] string name, CancellationToken cancellationToken)
        {
            ErrorOr<bool> result = await _protocolWebBridge.CheckProtocolNameExists(name, cancellationToken);
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// Duplicate Protocol Using Protocol Id
        /// </summary>
        /// <param name="protocolId">Existing Protocol Id</param>
        /// <param name="protocolName">New Protocol Name</param>
        /// <param name="cancellationToken">The token that can be used to cancel the operation.</param>
        /// <returns>
        /// - 200 Success
        /// - 404 - when the protocol with given protocol Id not found in database,
        /// - status 404- when duplicate protocol name given for new protocol
        /// - 500 - Internal server error
        /// </returns>
        [HttpPost]
        [Route("{protocolId}/duplicate/{protocolName}")]
        public async Task<IActionResult> DuplicateProtocol(Guid protocolId, string protocolName, CancellationToken cancellationToken)
        {
            ErrorOr<ProtocolDto> result = await _protocolWebBridge.DuplicateProtocol(protocolId, protocolName, cancellationToken);
            if (!result.IsError)
            {
                result.Value?.MapOperationsAndCalculationsToJson();
            }
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// Get Protocols that cannot be deleted from the given list
        /// </summary>
        /// <param name="protocolDeleteDto">List of Protocol IDs to be checked for deletability</param>
        /// <param name="cancellationToken">The token that can be used to cancel the operation.</param>
        /// <returns> 
        /// - A list of Protocol IDs that cannot be deleted  
        /// - 200 - Ok
        /// - 500 - Internal Server Error.
        /// </returns>
        [HttpPost]
        [Route("filter-deletable")]
        public async Task<IActionResult> GetUndeletableProtocols([FromBody] List<Guid> protocolDeleteDto, CancellationToken cancellationToken)
        {
            ErrorOr<List<Guid>> result = await _protocolWebBridge.GetUndeletableProtocols(protocolDeleteDto, cancellationToken);
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// Delete Protocol based on protocolId
        /// </summary>
        /// <param name="protocolId">Protocol Id</param>
        /// <param name="cancellationToken">The token that can be used to cancel the operation.</param>
        /// <returns>IActionResult</returns>
        [HttpDelete]
        [Route("{protocolId}")]
        public async Task<IActionResult> DeleteProtocol(Guid protocolId, CancellationToken cancellationToken)
        {
            ErrorOr<bool> result = await _protocolWebBridge.DeleteProtocol(protocolId, cancellationToken);
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// Deletes the list of Protocols
        /// </summary>
        /// <param name="protocolDeleteDto">List of Protocol IDs to be deleted</param>
        /// <param name="cancellationToken">The token that can be used to cancel the operation.</param>
        /// <returns> 
        /// - 200 - Ok
        /// - 500 - Internal Server Error.
        /// </returns>
        [HttpPost]
        [Route("delete-protocols")]
        public async Task<IActionResult> DeleteProtocols([FromBody] List<Guid> protocolDeleteDto, CancellationToken cancellationToken)
        {
            ErrorOr<bool> result = await _protocolWebBridge.DeleteProtocols(protocolDeleteDto, cancellationToken);
            return result.Match(response => Ok(response), errors => Problem(errors));
        }

        /// <summary>
        /// This endpoint returns a list of matching protocol names
        /// </summary>
        /// <param name="protocolName">Protocol name path parameter</param>
        /// <param name="cancellationToken">The token that can be used to cancel the operation.</param>
        /// <returns>
        /// - 200 - Success. Returns matching Protocol names.
        /// - 500 - Internal Server Error.
        /// </returns>
        [HttpGet]
        [Route("matching-names/{protocolName}")]
        public async Task<IActionResult> GetMatchingProtocolNames(string protocolName, CancellationToken cancellationToken)
        {
            ErrorOr<List<string>> result = await _protocolWebBridge.GetMatchingProtocolNames(protocolName, cancellationToken);
            return result.Match(response => Ok(response), errors => Problem(errors));
        }
    }
}
