/*
 * Exposes control endpoints that report the installed application bundle, check free disk space
 * for an upload, and install an uploaded update package. An install validates the upload and takes
 * a lock file before saving the zip into a per-session directory. It then checks size, disk space
 * and required entries, extracts migration histories and scripts, and compares database migration
 * state. Finally it stages the zip and scripts under /tmp/bodhi/software-updates, marks the
 * scripts executable and starts bodhi-apps.sh. The finally block releases the lock unless the
 * install process has started, in which case the lock stays and holds that process id.
 */
using BRITELIX.ControlService.Control;
using BRITELIX.ControlService.Helpers;
using BRITELIX.ControlService.Model;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using BRITELIX.ErrorLogger;
using UtilitiesMigrationsHelper = BRITELIX.Utilities.MigrationsHelper;

namespace BRITELIX.ControlService.Controllers
{
    /// <summary>
    /// Every endpoint here sits under control/software_updates and requires the
    /// "AdministratorOrStandard" authorization policy.
    /// </summary>
    [Route("control/software_updates")]
    [ApiController]
    [Authorize(Policy = "AdministratorOrStandard")]
    public class SoftwareUpdatesController : ControllerBase
    {
        /// <summary>
        /// Supplies the database names whose packaged migration histories are read during an
        /// install.
        /// </summary>
        private readonly DatabasesConfig _dbConfig;
        /// <summary>
        /// Compares the package's migration histories with the live databases to decide whether
        /// migration is possible or needed.
        /// </summary>
        private readonly MigrationsHelper _migrationsHelper;
        /// <summary>
        /// Runs the free-disk-space checks and adds migrations from code when the package carries
        /// no history files.
        /// </summary>
        private readonly SoftwareUpdatesHelper _softwareUpdatesHelper;

        /// <summary>
        /// Static, so every controller instance logs through the same provider instance.
        /// </summary>
        private static readonly LoggingProvider _logger = LoggingProvider.Instance;

        public SoftwareUpdatesController(DatabasesConfig dbConfig, MigrationsHelper migrationsHelper, SoftwareUpdatesHelper softwareUpdatesHelper)
        {
            _dbConfig = dbConfig;
            _migrationsHelper = migrationsHelper;
            _softwareUpdatesHelper = softwareUpdatesHelper;
        }

        /// <summary>
        /// Reports version, install file name and install time from text files in
        /// /bodhi/run/current, plus whether the update lock currently exists.
        /// </summary>
        [HttpGet("bodhi_apps")]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        [ProducesResponseType(200)]
        public async Task<ActionResult<GetCurrentBodhiAppsResponse>> GetCurrentBodhiAppsInfo()
        {
            // Turns any read failure, a null payload or a payload that is not a non-empty string
            // into an empty string, so a missing file never fails the request.
            Func<string, Task<string>> readFile = async (fileName) =>
            {
                string filePath = Path.Combine("/bodhi/run/current", fileName);

                (bool result, ControlResponse data) = await FileHelper.ReadFromFile(filePath);

                // If data.data holds a non-string object, "as string" yields null, IsNullOrEmpty
                // is true and the result is an empty string.
                return !result || data?.data == null || string.IsNullOrEmpty(data?.data as string) ? string.Empty : (data.data as string);
            };

            (bool isUpgradeInProgress, _) = await LockHelper.CheckLock(LockHelper.SoftwareUpdatesLockFilePath);

            // isUpgradeInProgress comes only from the presence of the lock file, not from any
            // running process check.
            var response = new GetCurrentBodhiAppsResponse()
            {
                status = "success",
                message = "Current bodhi apps information",
                info = new CurrentSoftwareInfo()
                {
                    installVersion = await readFile("version"),
                    installFilename = await readFile("install-file-name"),
                    installationDatetimeUtc = await readFile("installation_datetime"),
                    isUpgradeInProgress = isUpgradeInProgress
                }
            };
            
            // Answers 200 even when every file is missing; the fields are then empty strings.
            return Ok(response);
        }

        /// <summary>
        /// Check for minimal free space in storage.
        /// </summary>
        /// <param name="zip_file_in_bytes" example="0">Size of upgrade zip file in bytes.</param>
        /// <response code="200">Request successfully processed</response>
        /// <response code="401">You do not have permission to access the requested resource</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet("check_min_disk_free_space_for_update")]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        [ProducesResponseType(200)]
        public IActionResult GetCheckMinDiskFreeSpaceForBackup([FromQuery] long zip_file_in_bytes = 0)
        {
            (_, ControlResponse response) = _softwareUpdatesHelper.CheckZipFileForMinDiskSpaceForInstall(zip_file_in_bytes);

            // The check's bool result is discarded, so this always answers 200 and the caller must
            // read the status inside the response; zip_file_in_bytes defaults to 0 when omitted.
            return Ok(response);
        }

        /// <summary>
        /// Update bodhi apps, upload a package .zip file with the new Bodhi Apps.
        /// </summary>
        /// <param name="execute_database_ops" example="" nullable="true">
        /// 
        /// Analysis of the latest migration is not performed and database operations involved in the package install will be performed according to the selected option:
        /// **"migrate"** - try to apply migrations,
        /// **"seed"** - added new configuration parameters,
        /// **"migrate+seed"** - both: migrations and seeding.When this option is selected, database file backup and other checks are not performed, and all actions are completed with the first error.
        /// When this option is not set, these checks will be performed, and operations performed according to their results.
        /// If the database does not exist, the option is ignored.
        /// </param>
        /// <param name="disk_free_space_check" example="true" nullable="false">
        /// Not recommended to turn off, setting to False may cause disk overload and blocking of BodhiApps operations.
        /// For debugging: if set to True All checks for minimum free disk space will be performed; if set to False no checks are performed and it is assumed that all checks are performed by the software update package.
        /// </param>
        /// <response code="200">Request successfully processed</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">You do not have permission to access the requested resource</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost("bodhi_apps")]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(500)]
        [ProducesResponseType(200)]
        public async Task<IActionResult> UpdateBodhiApps(IFormFile file, [FromQuery]string execute_database_ops = "", [FromQuery]bool disk_free_space_check = true)
        {
            // Rejected before the lock is taken, so nothing needs releasing on this path.
            if (file == null || file.Length == 0)
            {
                return BadRequest(new ControlResponseWithCode()
                {
                    status = "error",
                    message = "Error: invalid 'file' parameter, no file uploaded",
                    data = new ControlResponseCode()
                    {
                        code = "SUC_invalid_parameter",
                        description = "invalid 'file' parameter, no file uploaded"
                    }
                });
            }
            
            // One id serves as session directory name, lock owner, and both session arguments
            // passed to the install script.
            string sessionId = App.GenerateSessionId;

            string lockFile = LockHelper.SoftwareUpdatesLockFilePath;

            // check for another operation of software update
            var (anotherInstallInProgress, anotherInstallInProgressResponse) = await LockHelper.CheckLock(lockFile);

            // This return sits before the try, so the finally block cannot delete the lock that
            // belongs to the other install.
            if (anotherInstallInProgress)
            {
                return Ok(anotherInstallInProgressResponse);
            }

            // create lock file
            await LockHelper.CreateLock(sessionId, lockFile, new[] { "/tmp/bodhi/software-updates" });

            // set session file
            var sessionDir = Session.SessionDir(sessionId, true);
            // Path.GetFileName drops directory parts sent by the client, e.g. "a/b/update.zip"
            // becomes "update.zip", so the zip lands directly in the session directory.
            var installFileName = Path.GetFileName(file.FileName);
            var zipFilePath = Path.Combine(sessionDir, installFileName);

            // Set to true only inside the process-started callback; the finally block keeps the
            // lock only when it is true.
            bool finishOnRestart = false;

            // Any non-empty execute_database_ops skips migration extraction and analysis, and the
            // value is passed to the script as given.
            bool customDatabaseOps = !string.IsNullOrEmpty(execute_database_ops);

            // Every return inside this try passes through the finally block, which releases the
            // lock unless the install process has started.
            try
            {
                // save uploaded file
                using (var stream = new FileStream(zipFilePath, FileMode.Create))
                {
                    await file.CopyToAsync(stream);
                }

                // check file
                (bool existsFile, long fileSize) = FileHelper.GetFileSize(zipFilePath);

                // Guards against a save that produced no file or an empty one, even though the
                // upload itself was non-empty.
                if (!existsFile || fileSize == 0)
                {
                    _logger.LogWithCallerDetails("Failed to save the uploaded file.", Serilog.Events.LogEventLevel.Error);

                    return Ok(new ControlResponseWithCode()
                    {
                        status = "error",
                        message = "Error: failed to save the uploaded file",
                        data = new ControlResponseCode()
                        {
                            code = "SUC_failed_to_save_file",
                            description = "failed to save the uploaded file"
                        }
                    });
                }

                // check if file is a zip file
                if (!zipFilePath.ToLowerInvariant().EndsWith(".zip"))
                {
                    _logger.LogWithCallerDetails("Invalid file format, not a zip file.", Serilog.Events.LogEventLevel.Error);

                    // Only the name's extension is tested here; a .zip that is not a real archive
                    // makes ZipFile.OpenRead throw below and ends in the generic catch response.
                    return Ok(new ControlResponseWithCode()
                    {
                        status = "error",
                        message = "Error: invalid file format, the uploaded file is not a zip file",
                        data = new ControlResponseCode()
                        {
                            code = "SUC_invalid_file_format",
                            description = "the uploaded file is not a zip file"
                        }
                    });
                }

                // check disk space
                if (disk_free_space_check)
                {
                    (bool checkOk, ControlResponse checkResponse) = _softwareUpdatesHelper.CheckZipFileForMinDiskSpaceForInstall(fileSize);

                    // A failed disk check returns the helper's own response with status 200.
                    if (!checkOk)
                    {
                        return Ok(checkResponse);
                    }
                }

                // These prefixes are archive paths and also serve as relative paths under the
                // session directory after extraction.
                string scriptsFolder = "apps/bodhi-apps-scripts/";

                string migrationsFolder = "apps/migrations/";

                // Overwritten by the migration analysis whenever execute_database_ops is empty;
                // otherwise it is not read when building the database operations.
                bool dbMigrationRequired = true;

                // The archive is disposed at the end of this block, before the zip file is moved
                // to the staging folder.
                using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
                {
                    // Each listed path must appear as an exact, case-sensitive entry FullName for
                    // the package to be accepted.
                    var verifyFile = new List<string>
                    {
                        "apps/bodhi-dotnet/auth/BRITELIX.SimpleIdentityProviderHost",
                        "apps/bodhi-dotnet/api/BRITELIX.API",
                        "apps/bodhi-dotnet/ws/BRITELIX.WebSocketServer",
                        "apps/bodhi-dotnet/ui/BRITELIX.WebUiServer",
                        "apps/bodhi-dotnet/control/BRITELIX.ControlService",
                        "apps/bodhi-ui/index.html",
                        "apps/swp-PyReader/VirtualEnv/bin/python"
                    };

                    // Each matching entry removes its path from the list, and the scan stops early
                    // once all are found; repeated entries do no harm.
                    foreach (var entry in archive.Entries)
                    {
                        verifyFile.Remove(entry.FullName);

                        if (verifyFile.Count() == 0)
                            break;
                    }

                    // Any path left in the list means a required entry is missing.
                    if (verifyFile.Count() != 0)
                    {
                        _logger.LogWithCallerDetails("Error: the uploaded file is not a valid file for update software.", Serilog.Events.LogEventLevel.Error);

                        return Ok(new ControlResponseWithCode()
                        {
                            status = "error",
                            message = "Error: the uploaded file is not a valid Bodhi Apps install",
                            data = new ControlResponseCode()
                            {
                                code = "SUC_invalid_bodhi_apps_install",
                                description = "the uploaded file is not a valid Bodhi Apps install"
                            }
                        });
                    }

                    // extract database migrations
                    if (!customDatabaseOps)
                    {
                        // Created even when no history file exists, so the per-database reads
                        // below always have a folder to look in.
                        Directory.CreateDirectory(Path.Combine(sessionDir, migrationsFolder));

                        foreach (var entry in archive.Entries)
                        {
                            // History files are matched by name suffix and extracted flat by Name,
                            // so same-named files from different archive folders overwrite one
                            // another and the last one wins.
                            if (entry.Name.EndsWith(UtilitiesMigrationsHelper.EFMigrationsHistory, StringComparison.OrdinalIgnoreCase))
                            {
                                var targetFile = Path.Combine(sessionDir, migrationsFolder, entry.Name);

                                Directory.CreateDirectory(Path.GetDirectoryName(targetFile));

                                entry.ExtractToFile(targetFile, true);
                            }
                        }
                    }


                    // extract bodhi-apps scripts folder
                    foreach (var entry in archive.Entries)
                    {
                        // Only entries under the scripts prefix (case-insensitive) for which
                        // InstallHelper.IsInsideFolder accepts the combined target path are
                        // written.
                        if (entry.FullName.StartsWith(scriptsFolder, StringComparison.OrdinalIgnoreCase) && InstallHelper.IsInsideFolder(sessionDir, Path.Combine(sessionDir, entry.FullName)))
                        {
                            var targetFile = Path.Combine(sessionDir, entry.FullName);

                            // A zip entry whose Name is empty is a directory entry, i.e. its
                            // FullName ends with a slash.
                            if (entry.Name == "") // folder
                            {
                                Directory.CreateDirectory(targetFile);
                            }
                            else // file
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(targetFile));

                                // Overwrite is on, so a repeated entry replaces the earlier
                                // extracted file.
                                entry.ExtractToFile(targetFile, true);
                            }
                        }
                    }

                    if (!customDatabaseOps)
                    {
                        // Entries whose full name ends with one of these service paths are
                        // extracted to the same relative path under the session directory.
                        var servicesPackagedMigrationHistory = new List<string> { "apps/bodhi-dotnet/auth/BRITELIX.SimpleIdentityProviderHost", "apps/bodhi-dotnet/api/BRITELIX.API" };

                        // extract and check packaged migrations
                        {
                            foreach (var entry in archive.Entries)
                            {
                                // Find returns the matching suffix or null, so a non-empty result
                                // means the entry belongs to one of the listed services.
                                if (!string.IsNullOrEmpty(servicesPackagedMigrationHistory.Find(e => entry.FullName.EndsWith(e, StringComparison.OrdinalIgnoreCase))) && InstallHelper.IsInsideFolder(sessionDir, Path.Combine(sessionDir, entry.FullName)))
                                {
                                    string folder = Path.Combine(sessionDir, entry.FullName);

                                    Directory.CreateDirectory(Path.GetDirectoryName(folder));

                                    entry.ExtractToFile(folder, true);
                                }
                            }
                        }

                        // include migrations from code if they are not packaged, it is necessary for backward compatibility
                        IDictionary<string, IEnumerable<string>> servicesCodeMigrationHistory = new Dictionary<string, IEnumerable<string>>();

                        // A null result means the migrations folder holds no history for that
                        // database, which is then left out of the dictionary.
                        foreach (string dbName in _dbConfig.DataBaseNames)
                        {
                            IEnumerable<string> migrationsFromFile = UtilitiesMigrationsHelper.ReadMigrationsFromFile(Path.Combine(sessionDir, migrationsFolder), dbName);

                            if (migrationsFromFile != null)
                            {
                                servicesCodeMigrationHistory.Add(dbName, migrationsFromFile);
                            }
                        }

                        // Migrations from code are added only when no database had a packaged
                        // history; if even one did, the others are not filled in.
                        if (servicesCodeMigrationHistory.Count == 0)
                        {
                            await _softwareUpdatesHelper.AddMigrationsFromCode(sessionDir, servicesCodeMigrationHistory);

                        }

                        (bool applicationDbOk, IDictionary<string, UtilitiesMigrationsHelper.MigrationStatus> migrationInfo, ControlResponse serviceMigrationError) = await _migrationsHelper.DumpDbHistoryAndCheckIfAllDatabasesMigrationIsPossible(sessionDir, servicesCodeMigrationHistory);

                        // An incompatible database returns the helper's error response with status
                        // 200, and the finally block releases the lock.
                        if (!applicationDbOk)
                        {
                            _logger.LogWithCallerDetails("Error incompatible database versions found.", Serilog.Events.LogEventLevel.Error);

                            return Ok(serviceMigrationError);
                        }

                        // Migration is required unless every status is UpToDate; All over an empty
                        // dictionary is true, so no entries gives false.
                        dbMigrationRequired = !migrationInfo.All(x => x.Value == UtilitiesMigrationsHelper.MigrationStatus.UpToDate);

                        _logger.LogWithCallerDetails($"UpdateBodhiApps: compatible database versions found, dbMigrationRequired = {dbMigrationRequired}", Serilog.Events.LogEventLevel.Information);
                    }
                }

                // extract/copy bodhi-apps scripts folder
                var scriptsFolderInZip = Path.Combine(sessionDir, scriptsFolder);

                // A packaged scripts folder is renamed to sessionDir/scripts; without one, the
                // currently installed scripts are copied there instead.
                if (Directory.Exists(scriptsFolderInZip))
                {
                    var scriptsDir = Path.Combine(sessionDir, "scripts");

                    Directory.Move(scriptsFolderInZip, scriptsDir);

                    scriptsFolderInZip = scriptsDir;
                }
                else // copy current version
                {
                    var scriptsDir = Path.Combine(sessionDir, "scripts");

                    FileHelper.CopyDirectory("/bodhi/run/current/scripts", scriptsDir);

                    scriptsFolderInZip = scriptsDir;
                }

                // cleanup /tmp/bodhi/software-updates/, verify file(s) are removed
                FileHelper.DeleteDirectory("/tmp/bodhi/software-updates");

                // save the uploaded software update - /tmp/bodhi/software-updates/
                var tempSoftwareUpdateFolderApps = $"/tmp/bodhi/software-updates/apps";

                // The staging tree was deleted just above and is rebuilt here, so no files from an
                // earlier upload remain in it.
                Directory.CreateDirectory(tempSoftwareUpdateFolderApps);

                var tempSoftwareUpdatePath = Path.Combine(tempSoftwareUpdateFolderApps, installFileName);

                // After this move the zip no longer exists in the session directory.
                System.IO.File.Move(zipFilePath, tempSoftwareUpdatePath);

                // move scripts folder to /tmp/bodhi/software-updates/
                var tempSoftwareUpdateFolderScripts = $"/tmp/bodhi/software-updates/scripts";

                // Directory.Move needs a destination that does not exist yet, which the earlier
                // deletion of the staging tree ensures.
                Directory.Move(scriptsFolderInZip, tempSoftwareUpdateFolderScripts);

                // set execute permission for scripts
                var sessionIdForChmod = App.GenerateSessionId;
                // Marks every regular file under the staged scripts folder executable; the path is
                // a fixed constant wrapped in single quotes.
                var commandParamForChmod = $"find '{tempSoftwareUpdateFolderScripts}' -type f -exec chmod +x" + " {} \\;";

                // A separate session id lets this command's session directory be deleted right
                // after; its result is ignored, so a chmod failure does not stop the install.
                var (_, res) = RunCmd.Execute(sessionIdForChmod, null, commandParamForChmod, null, null, new RunCmdStreams() { StdOutLogToConsole = true}, true);

                Session.DeleteSessionDir(sessionIdForChmod);

                // Execute the Command
                bool execute = true;

                // execute is always true, so with no custom value a required migration yields
                // "migrate+seed" and an up-to-date database yields "seed"; a custom value is used
                // as given.
                string database_ops = string.IsNullOrEmpty(execute_database_ops) ? (dbMigrationRequired ? (execute ? "migrate+seed" : "migrate") : (execute ? "seed" : string.Empty)) : execute_database_ops;
 
                // The flag is added only when an operation was chosen, with the value
                // shell-quoted.
                string command_param_migration_op = string.IsNullOrEmpty(database_ops) ? string.Empty : $"--execute-database-ops {ShellQuote(database_ops)}";

                // The client-supplied file name is shell-quoted, while the generated session id is
                // inserted as is.
                var command = $"{"./bodhi-apps.sh"} --session-id {sessionId} --master-session-id {sessionId} --install-applications yes --install-pyrunner yes --install-applications-filename {ShellQuote(installFileName)} --create-services overwrite " +
                            $" --framework-language dotnet " + // .net 8 apps
                            $" --set-localization yes {command_param_migration_op}"; 

                (_, ControlResponse response) = RunCmd.Execute(sessionId, null, command, tempSoftwareUpdateFolderScripts, new RunCmdCallbacks()
                {
                    OnProcessStarted = runCmd =>
                    {
                        // Records the started process id in the lock, or 0 when no Process is
                        // present; the callback is synchronous, so it blocks on Wait.
                        LockHelper.UpdateLock(lockFile, runCmd.Process?.Id ?? 0).Wait();
                        // From here on the finally block leaves the lock in place for the running
                        // install.
                        finishOnRestart = true;
                    }
                }, null, false);
                
                // The script runner's response is returned with status 200 whatever its outcome.
                return Ok(response);
            }
            catch (Exception ex)
            {
                // Any exception, including a non-zip file failing to open, gives a generic error
                // with status 200; the lock is released unless the process already started.
                _logger.LogWithCallerDetails("Error on UpdateBodhiApps - {0}", Serilog.Events.LogEventLevel.Error, ex);

                return Ok(new ControlResponseWithCode()
                {
                    status = "error",
                    message = "Error: failed to UpdateBodhiApps",
                    data = new ControlResponseCode()
                    {
                        code = "SUC_internal_server_error",
                        description = "Internal Server Error"
                    }
                });
            }
            finally
            {
                // Releases the lock on every exit that happens before the install process starts,
                // including the early error returns inside the try.
                if (!finishOnRestart)
                {
                    await LockHelper.DeleteLock(lockFile, true);
                }
            }
        }

        /// <summary>
        /// Builds a POSIX single-quoted shell word: each quote becomes '\'' so it closes, escapes
        /// and reopens the string; e.g. it's becomes 'it'\''s', and null becomes ''.
        /// </summary>
        private static string ShellQuote(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }
    }
}
