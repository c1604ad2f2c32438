/*
 * Exposes export endpoints under web/exports for the administrator-or-standard policy: creating
 * and deleting automatic exports for a protocol, and starting manual or batch exports. Each action
 * hands its input to the export web bridge and maps an error list to a problem response through
 * the base controller. The two start actions first fill in the caller's time zone from the
 * Time-Zone header.
 */
using ErrorOr;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BRITELIX.Entities.Constants;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Exports;

namespace BRITELIX.API.Controllers
{
    [Route("web/exports")]
    [Authorize(Policy = nameof(UserRole.AdministratorOrStandard))]
    public class ExportController : ApiController
    {
        private readonly IExportWebBridge _exportWebBridge;

        public ExportController(IExportWebBridge exportWebBridge)
        {
            _exportWebBridge = exportWebBridge;
        }
        
        [HttpPost]
        [Route("")]
        public async Task<IActionResult> CreateExport(string protocolId, [FromBody] AutoExportDto exportDto, CancellationToken cancellationToken)
        {
            // A missing body, or one that fails IsValid for the Save workflow mode, ends in a 400;
            // when the body is missing, that 400 carries no validation details.
            if (exportDto is null || !exportDto.IsValid(Entities.EnumTypes.WorkFlowMode.Save))
            {
                return BadRequest(exportDto?.ValidationResult());
            }
            ErrorOr<AutoExportDto> resp = await _exportWebBridge.CreateExport(protocolId, exportDto, cancellationToken);
            return resp.Match(r => Ok(r), errors => Problem(errors));
        }
        
        [HttpDelete]
        [Route("{exportId}")]
        public async Task<IActionResult> DeleteExport(string protocolId, string exportId, CancellationToken cancellationToken)
        {
            // Both ids are passed through as strings, and only exportId comes from the route.
            ErrorOr<bool> resp = await _exportWebBridge.DeleteExport(protocolId, exportId, cancellationToken);
            return resp.Match(r => Ok(r), errors => Problem(errors));
        }
        
        /// <summary>
        /// Manual Export 
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("manual/start")]
        public async Task<IActionResult> PrepareProtocolExport([FromBody] ExportRequestDto request, CancellationToken cancellationToken)
        {
            // Only the first Time-Zone header value is used, without validation; e.g.
            // "Europe/Berlin" is passed as is, while a missing or blank header becomes "UTC".
            var timeZone = Request.Headers["Time-Zone"]
                .FirstOrDefault();
            
            // Use a default TimeZone in case timeZone is null or empty
            request.Context.TimeZone = string.IsNullOrWhiteSpace(timeZone) ? "UTC" : timeZone;
            var resp = await _exportWebBridge.PrepareProtocolExport(request, screen:null, cancellationToken:cancellationToken);
            // The success value is already an IActionResult built by the bridge, so it is returned
            // unchanged.
            return resp.Match(r=> r, errors => Problem(errors));
        }
        
        /// <summary>
        /// Manual Export from Run Batch Screen.
        /// Used in Analyte Export and Viewing
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("batch/start")]
        public async Task<IActionResult> PrepareBatchProtocolExport([FromBody] BatchExportRequestDto request, CancellationToken cancellationToken)
        {
            var timeZone = Request.Headers["Time-Zone"]
                .FirstOrDefault();
            
            // Use a default TimeZone in case timeZone is null or empty
            request.TimeZone = string.IsNullOrWhiteSpace(timeZone) ? "UTC" : timeZone;
            // The header is handled as in the manual export, but the zone is stored on the request
            // itself rather than on its Context, and no screen argument is passed.
            var resp = await _exportWebBridge.PrepareBatchProtocolExport(request, cancellationToken);
            return resp.Match(r=> r, errors => Problem(errors));
        }
    }
}
