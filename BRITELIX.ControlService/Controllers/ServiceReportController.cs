/*
 * Lists, downloads, generates and deletes zip service reports kept in /bodhi/reports, and reports
 * are addressed by their file name without ".zip". Listing strips each file path down to its bare
 * name, and the download and delete endpoints add ".zip" back to that name to rebuild the path.
 * Generation uses the lock-and-script sequence from the control endpoints, then parses the script
 * output for an exit status and a report name. It returns a structured description of the report
 * only when both are found.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BRITELIX.ControlService.Control;
using BRITELIX.ControlService.Helpers;
using BRITELIX.ControlService.Model;
using BRITELIX.ErrorLogger;

namespace BRITELIX.ControlService.Controllers
{
    [Route("control/servicereport")]
    [ApiController]
    [Authorize(Policy = "AdministratorOrStandard")]
    public class ServiceReportController(): ControllerBase
    {
        #region Variable Decalarations
        private static readonly LoggingProvider _logger = LoggingProvider.Instance;
        #endregion
        #region Service Report Management
        /// <summary>
        /// Get the list of Service Report
        /// </summary>
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public ActionResult<ControlResponse> GetServiceReports()
        {
            // Only .zip files in the reports folder are listed; when the helper reports failure,
            // its response is returned with 404.
            var (ok, response) = FileHelper.EnumerateAllFilesInFolder("/bodhi/reports", "*.zip");
            if (ok)
            {
                // Turns "/bodhi/reports/r1.zip" into "r1", the same form the download and delete
                // routes expect; data that is not a string sequence becomes null.
                response.data = (response.data as IEnumerable<string>)?.Select(filePath => Path.GetFileNameWithoutExtension(filePath));
                return Ok(response);
            }
            return NotFound(response);
        }
        /// <summary>
        /// Download the Service Report
        /// </summary>
        [HttpGet("{serviceReportName}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public ActionResult DownloadServiceReport(string serviceReportName)
        {
            // Removes quotes, backslashes and slashes and then trims, so "../r1" becomes "..r1";
            // dots are kept.
            serviceReportName = serviceReportName?.Replace("\"", "").Replace("'", "").Replace("\\", "").Replace("/", "").Trim() ?? "";
            if (string.IsNullOrEmpty(serviceReportName))
            {
                _logger.LogWithCallerDetails(
                    $"Invalid 'serviceReportName' parameter.", Serilog.Events.LogEventLevel.Error);
                return BadRequest(new ControlResponseWithCode
                {
                    status = "error",
                    message = "Error: invalid 'serviceReportName' parameter",
                    data = new ControlResponseCode
                    {
                        code = "SRC_invalid_parameter",
                        description = "Error: invalid 'serviceReportName' parameter",
                    },
                });
            }
            // The ".zip" extension is always added here, so the caller passes the bare report name
            // returned by the list endpoint.
            var filePath = Sanitize.BuildPath("/bodhi/reports", $"{serviceReportName}.zip");
            // A missing file is logged and answered with 404 before any stream is opened.
            if (!System.IO.File.Exists(filePath))
            {
                _logger.LogWithCallerDetails(
                    $"Service Report not found.", Serilog.Events.LogEventLevel.Error);
                return NotFound(new ControlResponseWithCode
                {
                    status = "error",
                    message = $"Service Report not found",
                    data = new ControlResponseCode
                    {
                        code = "SRC_service_report_not_found",
                        description = $"Service Report not found",
                    },
                });
            }

            // The stream is handed to the file result, which writes it as a zip attachment named
            // after the requested report.
            return File(new FileStream(filePath, FileMode.Open, FileAccess.Read), "application/zip", $"{serviceReportName}.zip");
        }
        /// <summary>
        /// Generate the Service Report
        /// </summary>
        [HttpPost]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<string>> GenerateServiceReport([FromQuery] string clientDateTime = "")
        {
            var sessionId = App.GenerateSessionId;

            // Report generation has its own lock, so only one generation can run at a time.
            var lockFile = LockHelper.ServiceReportLockFilePath;
            var (ok, response) = await LockHelper.CheckLock(lockFile);
            if (ok)
            {
                return Ok(response);
            }
            await LockHelper.CreateLock(sessionId, lockFile);

            string executionFile = "./bodhi-apps.sh";
            var args = $"{executionFile} --session-id {sessionId} --master-session-id {sessionId} --generate-service-report yes";
            // Uses the same character filter as reinitialization; characters outside word
            // characters and ":.+-/" are dropped before the option is appended.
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
                }
            };
            (ok, response) = RunCmd.Execute(sessionId, null, args, scriptsDir, callbacks);
            // The lock is released before the output is parsed, because parsing needs no lock.
            await LockHelper.DeleteLock(lockFile, true);
            // Parse the result
            if (ok && response.status == "success" && response.data != null)
            {
                // Parsing applies only when the runner returned its output as a string; other data
                // leaves the runner's response unchanged.
                string? lastData = response.data as string;
                if (!string.IsNullOrEmpty(lastData))
                {
                    // Reads the word that follows the status marker and whitespace; output
                    // containing "GENERATE_SERVICE_REPORT_EXIT_STATUS true" passes this check.
                    Match exitCodeMatch = Regex.Match(lastData, @"(?<=GENERATE_SERVICE_REPORT_EXIT_STATUS\s)\w+");
                    if (exitCodeMatch.Success && exitCodeMatch.Value.Trim() == "true")
                    {
                        // Takes the non-whitespace token after the name marker, so
                        // "SERVICE_REPORT_NAME report_a" yields "report_a".
                        Match reportNameMatch = Regex.Match(lastData, @"(?<=SERVICE_REPORT_NAME\s)[^\s\n]+");
                        if (reportNameMatch.Success && !string.IsNullOrEmpty(reportNameMatch.Value))
                        {
                            // Replaces the raw script response with the report name and its
                            // download file name, for example "report_a" and "report_a.zip".
                            response = new ControlResponse
                            {
                                sessionId = sessionId,
                                status = "success",
                                message = $"Service Report was generated",
                                data = new GeneratedServiceReportInfo
                                {
                                    serviceReportName = reportNameMatch.Value.Trim(),
                                    serviceReportDownloadFilename = $"{reportNameMatch.Value.Trim()}.zip",
                                },
                            };
                        }
                    }
                }
            }
            else
            {
                // This log fires only when the run itself failed, was not successful or returned
                // no data; a missing status or name marker keeps the raw response without logging.
                _logger.LogWithCallerDetails(
                    $"Failed to generate a report.", Serilog.Events.LogEventLevel.Error);
            }
            // Always answers 200, so callers must read status and data to know whether a report
            // was produced.
            return Ok(response);
        }
        /// <summary>
        /// Remove the Service Report.
        /// </summary>
        [HttpDelete("{serviceReportName}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public ActionResult<ControlResponse> DeleteServiceReport(string serviceReportName)
        {
            // Uses the same stripping as download, so a name works for both deletion and download.
            serviceReportName = serviceReportName?.Replace("\"", "").Replace("'", "").Replace("\\", "").Replace("/", "").Trim() ?? "";
            if (string.IsNullOrEmpty(serviceReportName))
            {
                return BadRequest(new ControlResponseWithCode
                {
                    status = "error",
                    message = "Error: invalid 'serviceReportName' parameter",
                    data = new ControlResponseCode
                    {
                        code = "invalid_parameter",
                        description = $"Error: invalid 'serviceReportName' parameter",
                    },
                });
            }
            // Deletes "<name>.zip" under the reports folder, using the same path building as
            // download.
            var (ok, response) = FileHelper.DeleteFile(Sanitize.BuildPath("/bodhi/reports", $"{serviceReportName}.zip"));
            if (ok)
            {
                return Ok(response);
            }
            // Any failure reported by the delete helper is returned as 404, whatever its cause.
            return NotFound(response);
        }
        #endregion
    }
}
