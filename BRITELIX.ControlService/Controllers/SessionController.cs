using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using BRITELIX.ControlService.Model;

namespace BRITELIX.ControlService.Controllers;

/// <summary>
/// Web API Controller to retrieve run status (and stdout/stderr) and read files in a session, abort a running session and delete a session
/// </summary>
[Route("control/session")]
[ApiController]
[Authorize(Policy="AdministratorOrStandard")]
public class SessionController : ControllerBase
{
    /// <summary>
    /// API function to get session run status (and stdout/stderr)
    /// </summary>
    /// <param name="sessionId">sessionId to get status and stdout/stderr of</param>
    /// <param name="waitForCompletionMs">If greater than zero then the function will block (up to the specified number of milliseconds) until the status reports not running (or the timeout is exceeded). Useful for waiting until a long running job has completed, avoiding polling.</param>
    /// <returns>ActionResult</returns>
    [HttpGet("{sessionId}/status")]
    [ProducesResponseType(typeof(ControlResponse), 200)]
    [ProducesResponseType(typeof(ControlResponseWithCode), 400)]
    [ProducesResponseType(typeof(ControlResponse), 404)]
    [ProducesResponseType(typeof(ControlResponse), 500)]
    [ProducesResponseType(typeof(ControlResponseWithCode), 401)]
    public async Task<ActionResult<ControlResponse>> GetSessionRunStatus(string sessionId, [FromQuery] int waitForCompletionMs = 0)
    {
        // Sanitize parameters
        sessionId = (sessionId ?? "").Replace(@"""", "").Replace(@"'", "").Replace(@"\", "").Replace(@"/", "").Trim();

        // Validate parameters
        if (string.IsNullOrEmpty(sessionId) || sessionId == "." || sessionId == "..")
        {
            // The echoed sessionId is the sanitized value, so it may be empty rather than what the
            // caller sent.
            return BadRequest(new ControlResponseWithCode()
            {
                sessionId = sessionId,
                status = "error",
                message = "Error: invalid 'sessionId' parameter",
                data = new ControlResponseCode()
                {
                    code = "SC_invalid_sessionId_parameter",
                    description = "Error: invalid 'sessionId' parameter",
                }
            });
        }

        // waitForCompletionMs is passed through without checking its range. Any blocking up to
        // that limit happens inside Control.Session, so this request can stay open for that long.
        var (success, response) = await Control.Session.GetSessionRunStatus(sessionId, waitForCompletionMs);
        if (success)
        {
            return Ok(response);
        }
        // Every unsuccessful result is reported as 404, whatever the cause, even though 500 is
        // declared above.
        return NotFound(response);
    }

    /// <summary>
    /// API function to abort session
    /// </summary>
    /// <param name="sessionId">sessionId to abort</param>
    /// <returns>ActionResult</returns>
    [HttpPost("{sessionId}/abort")]
    [ProducesResponseType(typeof(ControlResponse), 200)]
    [ProducesResponseType(typeof(ControlResponseWithCode), 400)]
    [ProducesResponseType(typeof(ControlResponse), 404)]
    [ProducesResponseType(typeof(ControlResponse), 500)]
    [ProducesResponseType(typeof(ControlResponseWithCode), 401)]
    public ActionResult<ControlResponse> AbortSession(string sessionId)
    {
        // Sanitize parameters
        sessionId = (sessionId ?? "").Replace(@"""", "").Replace(@"'", "").Replace(@"\", "").Replace(@"/", "").Trim();

        // Validate parameters
        if (string.IsNullOrEmpty(sessionId) || sessionId == "." || sessionId == "..")
        {
            return BadRequest(new ControlResponseWithCode()
            {
                sessionId = sessionId,
                status = "error",
                message = "Error: invalid 'sessionId' parameter",
                data = new ControlResponseCode()
                {
                    code = "SC_invalid_sessionId_parameter",
                    description = "Error: invalid 'sessionId' parameter",
                }
            });
        }

        // Unlike the status and file calls, abort is synchronous and returns once Control.Session
        // reports success or failure.
        var (success, response) = Control.Session.AbortSession(sessionId);
        if (success)
        {
            return Ok(response);
        }
        // A failed abort also maps to 404, so callers cannot tell an unknown session from one that
        // could not be aborted.
        return NotFound(response);
    }

    /// <summary>
    /// API function to get session file
    /// </summary>
    /// <param name="sessionId">sessionId</param>
    /// <param name="fileName">fileName of the file to return</param>
    /// <returns>ActionResult</returns>
    [HttpGet("{sessionId}/file/{fileName}")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(typeof(ControlResponseWithCode), 400)]
    [ProducesResponseType(typeof(ControlResponse), 404)]
    [ProducesResponseType(typeof(ControlResponse), 500)]
    [ProducesResponseType(typeof(ControlResponseWithCode), 401)]
    public async Task<ActionResult<ControlResponse>> GetSessionFile(string sessionId, string fileName)
    {
        // Sanitize parameters
        sessionId = (sessionId ?? "").Replace(@"""", "").Replace(@"'", "").Replace(@"\", "").Replace(@"/", "").Trim();

        // Validate parameters
        if (string.IsNullOrEmpty(sessionId) || sessionId == "." || sessionId == "..")
        {
            return BadRequest(new ControlResponseWithCode()
            {
                sessionId = sessionId,
                status = "error",
                message = "Error: invalid 'sessionId' parameter",
                data = new ControlResponseCode()
                {
                    code = "SC_invalid_sessionId_parameter",
                    description = "Error: invalid 'sessionId' parameter",
                }
            });
        }

        // Sanitize parameters
        fileName = (fileName ?? "").Replace(@"""", "").Replace(@"'", "").Replace(@"\", "").Replace(@"/", "").Trim();

        // The file name gets the same stripping as sessionId. That stripping cannot remove "." or
        // "..", so those two are rejected here explicitly.
        if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
        {
            // The response echoes the sessionId but not the rejected fileName. Only the error code
            // identifies which parameter failed.
            return BadRequest(new ControlResponseWithCode()
            {
                sessionId = sessionId,
                status = "error",
                message = "Error: invalid 'fileName' parameter",
                data = new ControlResponseCode()
                {
                    code = "SC_invalid_fileName_parameter",
                    description = "Error: invalid 'fileName' parameter",
                }
            });
        }

        // Both parameters are used only in their sanitized form, with quotes, slashes and
        // backslashes removed and surrounding whitespace trimmed.
        var (success, response) = await Control.Session.GetSessionFile(sessionId, fileName);
        // Success alone is not enough here, because the file bytes are carried in response.data. A
        // null response or null data falls through to the 404 below.
        if (success && response?.data != null)
        {
            // The raw bytes are returned as UTF-8 plain text rather than wrapped in a
            // ControlResponse, matching the string type declared for 200.
            return File(response.data, "text/plain; charset=UTF-8");
        }
        return NotFound(response);
    }

    /// <summary>
    /// API function to delete session
    /// </summary>
    /// <param name="sessionId">sessionId to delete</param>
    /// <returns>ActionResult</returns>
    [HttpDelete("{sessionId}")]
    [ProducesResponseType(typeof(ControlResponse), 200)]
    [ProducesResponseType(typeof(ControlResponseWithCode), 400)]
    [ProducesResponseType(typeof(ControlResponse), 404)]
    [ProducesResponseType(typeof(ControlResponse), 500)]
    [ProducesResponseType(typeof(ControlResponseWithCode), 401)]
    public ActionResult<ControlResponse> DeleteSession(string sessionId)
    {
        // Sanitize parameters
        sessionId = (sessionId ?? "").Replace(@"""", "").Replace(@"'", "").Replace(@"\", "").Replace(@"/", "").Trim();

        // Validate parameters
        if (string.IsNullOrEmpty(sessionId) || sessionId == "." || sessionId == "..")
        {
            return BadRequest(new ControlResponseWithCode()
            {
                sessionId = sessionId,
                status = "error",
                message = "Error: invalid 'sessionId' parameter",
                data = new ControlResponseCode()
                {
                    code = "SC_invalid_sessionId_parameter",
                    description = "Error: invalid 'sessionId' parameter",
                }
            });
        }

        // Deletion uses the same sanitized sessionId rules as the other endpoints, so an id that
        // differs only in stripped characters resolves to the same session.
        var (success, response) = Control.Session.DeleteSession(sessionId);
        if (success)
        {
            return Ok(response);
        }
        // Any failed delete is reported as 404.
        return NotFound(response);
    }
}
