/*
 * Exposes authorized HTTP endpoints that report service health, start or stop services, run
 * database operations, list mounts and reinitialize the instrument. Each long-running action
 * follows the same sequence: check its lock file, create the lock, run the shared shell script
 * with a fresh session id, record the started process id in the lock, then delete the lock. Only
 * ReInitializeInstrument breaks this pattern, and it keeps its lock once the process has started.
 * Every script-driven endpoint returns the script runner's response body with HTTP 200, including
 * the early return when the lock check reports true.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BRITELIX.ControlService.Control;
using BRITELIX.ControlService.Helpers;
using BRITELIX.ControlService.Model;
using BRITELIX.ErrorLogger;

namespace BRITELIX.ControlService.Controllers
{
    /// <summary>
    /// Every route here sits under "control" and requires the "AdministratorOrStandard" policy,
    /// including the health check.
    /// </summary>
    [Route("control")]
    [ApiController]
    [Authorize(Policy = "AdministratorOrStandard")]
    public class ControlController(): ControllerBase
    {
        #region Variable Decalarations
        /// <summary>
        /// Only ReInitializeInstrument writes to this shared logger, from its failure path.
        /// </summary>
        private static readonly LoggingProvider _logger = LoggingProvider.Instance;
        #endregion

        #region Helthcheck Endpoints
        [HttpGet("health")]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        public ActionResult<ControlResponse> HealthCheck()
        {
            // Returns a fixed body and touches no lock or script, so its 200 reflects only that
            // the controller is reachable.
            return Ok(new ControlResponseWithCode
            {
                status = "success",
                message = "Service is running",
                data = new ControlResponseCode
                {
                    code = "service_running",
                    description = "Service is running",
                },
            });
        }
        #endregion
        #region Control Endpoints
        [HttpPost("stop_services")]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<ControlResponse>> StopServices()
        {
            // The same id is passed as both session id and master session id, so the lock and the
            // script run share one identifier.
            var sessionId = App.GenerateSessionId;

            var lockFile = LockHelper.StartAndStopServicesLockFilePath;
            // When CheckLock reports true, its own response is returned unchanged and no script is
            // started.
            var (ok, response) = await LockHelper.CheckLock(lockFile);
            if (ok)
            {
                return Ok(response);
            }
            // The lock is created before the script launches, so a second request arriving during
            // the run takes the early-return branch above.
            await LockHelper.CreateLock(sessionId, lockFile);

            var executionFile = "./bodhi-apps.sh";
            var args = $"{executionFile} --session-id {sessionId} --master-session-id {sessionId} --stop-services yes-all";
            var scriptsDir = "/bodhi/run/current/scripts";
            var callbacks = new RunCmdCallbacks
            {
                OnProcessStarted = runCmd =>
                {
                    // Runs when the process starts and blocks on the update so the lock holds the
                    // real process id; a null process is recorded as id 0.
                    LockHelper.UpdateLock(lockFile, runCmd.Process?.Id ?? 0).Wait();
                }
            };
            // Only the response half of the runner's result is kept, so a failed run is still
            // reported through the 200 response body.
            response = RunCmd.Execute(sessionId, null, args, scriptsDir, callbacks).Item2;

            // Deleted only after Execute returns, so the lock covers the whole script run.
            await LockHelper.DeleteLock(lockFile, true);
            return Ok(response);
        }

        [HttpPost("start_services")]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<ControlResponse>> StartServices()
        {
            var sessionId = App.GenerateSessionId;

            var lockFile = LockHelper.StartAndStopServicesLockFilePath;
            var (ok, response) = await LockHelper.CheckLock(lockFile);
            if (ok)
            {
                return Ok(response);
            }
            // StopServices uses the same lock file path, so a lock taken by either endpoint is
            // seen by the other's CheckLock.
            await LockHelper.CreateLock(sessionId, lockFile);

            string executionFile = "./bodhi-apps.sh";
            var args = $"{executionFile} --session-id {sessionId} --master-session-id {sessionId} --start-services yes-all";
            string scriptsDir = "/bodhi/run/current/scripts";
            var callbacks = new RunCmdCallbacks
            {
                OnProcessStarted = runCmd =>
                {
                    LockHelper.UpdateLock(lockFile, runCmd.Process?.Id ?? 0).Wait();
                }
            };
            response = RunCmd.Execute(sessionId, null, args, scriptsDir, callbacks).Item2;
            await LockHelper.DeleteLock(lockFile, true);
            return Ok(response);
        }
        #endregion
        #region Control Hardware Management
        [HttpPost("execute_database_ops/{operation}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<ControlResponse>> ExecuteDatabaseOps(string operation)
        {
            // Quotes, backslashes and slashes are stripped first, and a null route value becomes
            // empty.
            operation = operation?.Replace("\"", "").Replace("'", "").Replace("\\", "").Replace("/", "").Trim() ?? "";
            // Keeps only word characters, dots and hyphens, because the value is appended to the
            // script command line; "backup;rm x" becomes "backuprmx".
            operation = Regex.Replace(operation, @"[^\w.\-]", "");
            // Rejects input that is empty or was reduced to nothing by the filters, before any
            // lock is taken.
            if (string.IsNullOrEmpty(operation))
            {
                return BadRequest(new ControlResponseWithCode
                {
                    status = "error",
                    message = $"Error: invalid 'operation' parameter",
                    data = new ControlResponseCode
                    {
                        code = "CS_invalid_parameter",
                        description = $"Error: invalid 'operation' parameter",
                    },
                });
            }

            var sessionId = App.GenerateSessionId;

            // This lock file is separate from the start/stop lock, so a database operation can run
            // while services are being started or stopped.
            var lockFile = LockHelper.ExecuteDatabaseOpsLockFilePath;
            var (ok, response) = await LockHelper.CheckLock(lockFile);
            if (ok)
            {
                return Ok(response);
            }
            await LockHelper.CreateLock(sessionId, lockFile);

            string executionFile = "./bodhi-apps.sh";
            var args = $"{executionFile} --session-id {sessionId} --master-session-id {sessionId} --execute-database-ops {operation}";
            string scriptsDir = "/bodhi/run/current/scripts";
            var callbacks = new RunCmdCallbacks
            {
                OnProcessStarted = runCmd =>
                {
                    LockHelper.UpdateLock(lockFile, runCmd.Process?.Id ?? 0).Wait();
                }
            };
            response = RunCmd.Execute(sessionId, null, args, scriptsDir, callbacks).Item2;
            await LockHelper.DeleteLock(lockFile, true);
            return Ok(response);
        }
        /// <summary>
        /// Return the mounts info
        /// </summary>
        [HttpGet("mounts")]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        public ActionResult<ControlResponse> GetMountsInfo()
        {
            // Mount data comes straight from FileHelper and is not checked here, so this endpoint
            // always answers 200.
            return Ok(new ControlResponse
            {
                status = "success",
                message = "return a list of available mounts",
                data = FileHelper.GetMountsInfo(),
            });
        }
        #endregion
        #region Control Instrument Management
        [HttpPost("reinitialize_instrument")]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<ControlResponse>> ReInitializeInstrument([FromQuery] string clientDateTime = "")
        {
            var sessionId = App.GenerateSessionId;
            // Reinitialization has its own lock file, separate from the start/stop and database
            // locks.
            var lockFile = LockHelper.ReinitializeInstrumentLockFilePath;
            var (ok, response) = await LockHelper.CheckLock(lockFile);
            if (ok)
            {
                return Ok(response);
            }
            await LockHelper.CreateLock(sessionId, lockFile);

            // Set from inside the start callback, and read in finally to decide whether the lock
            // is released.
            var finishOnRestart = false;
            try
            {
                string executionFile = "./bodhi-apps.sh";
                var args = $"{executionFile} --session-id {sessionId} --master-session-id {sessionId} --reinitialize-instrument yes";
                // The client time is reduced to word characters and ":.+-/" before it reaches the
                // command line; "10:15; x" becomes "10:15x", and an empty result adds no option.
                clientDateTime = Regex.Replace(clientDateTime ?? "", @"[^\w:.+\-/]", "");
                if (!string.IsNullOrEmpty(clientDateTime))
                {
                    args += " --client-datetime " + clientDateTime;
                }
                string scriptsDir = "/bodhi/run/current/scripts";
                var callbacks = new RunCmdCallbacks
                {
                    OnProcessStarted = runCmd =>
                    {
                        LockHelper.UpdateLock(lockFile, runCmd.Process?.Id ?? 0).Wait();
                        // Once the process has started, the lock is left in place when this
                        // request finishes, so repeat requests keep taking the early-return path.
                        finishOnRestart = true;
                    }
                };
                response = RunCmd.Execute(sessionId, null, args, scriptsDir, callbacks, null, false).Item2;
                return Ok(response);
            }
            catch (Exception e)
            {
                // Exceptions are logged and answered with a 200 carrying an error body, matching
                // how the other endpoints report failures.
                _logger.LogWithCallerDetails($"Operation failed: {"ReInitializeInstrument: " + e.Message}", Serilog.Events.LogEventLevel.Error);
                return Ok(new ControlResponseWithCode
                {
                    status = "error",
                    message = $"Error: failed to ReInitializeInstrument",
                    data = new ControlResponseCode
                    {
                        code = "CS_internal_server_error",
                        description = "Internal Server Error",
                    }
                });
            }
            finally
            {
                // The lock is removed only when no process started, such as after an exception
                // before launch, so a failed attempt does not block the next one.
                if (!finishOnRestart)
                {
                    await LockHelper.DeleteLock(lockFile, true);
                }
            }
        }
        #endregion
    }
}
