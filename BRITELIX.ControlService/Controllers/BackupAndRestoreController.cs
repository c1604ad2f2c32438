/*
 * Exposes HTTP endpoints that back up every configured database into one downloadable zip, restore
 * them all from such a zip, and check beforehand whether there is enough free disk space. Backup
 * and restore share one lock file, which is checked and created under a process-wide semaphore, so
 * only one of these operations runs at a time and the lock is removed in a finally block. Both
 * operations first collect migration ids from each database's service while it is still running.
 * They then stop the other services with a shell script, do the work, and restart the services
 * with the same script. During restore, the uploaded archive is validated against the services'
 * migration ids before anything is stopped. When the restored data needs migrating, a migrate+seed
 * step runs and is verified, and the original databases are put back if that verification fails.
 * Outcomes, including most errors, are reported as JSON bodies with status 200.
 */
using System.IO.Compression;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using BRITELIX.ControlService.Control;
using BRITELIX.ControlService.Helpers;
using BRITELIX.ControlService.Model;
using BRITELIX.ErrorLogger;
using BRITELIX.Utilities;

namespace BRITELIX.ControlService.Controllers
{
    /// <summary>
    /// Every action requires the "AdministratorOrStandard" authorization policy. [ApiController]
    /// makes the framework answer with 400 by itself when model binding fails.
    /// </summary>
    [Route("control/backup_and_restore")]
    [ApiController]
    [Authorize(Policy = "AdministratorOrStandard")]
    public class BackupAndRestoreController : ControllerBase
    {
        /// <summary>
        /// Provides the disk-space checks and the multi-database restore.
        /// </summary>
        private readonly BackupAndRestore _backupAndRestore;
        /// <summary>
        /// Supplies DataBaseNames, the list that both backup and restore loop over, and Processes,
        /// which restore passes to KillPgAdminProcess.
        /// </summary>
        private readonly DatabasesConfig _dbConfig;
        /// <summary>
        /// Builds each database's service URL, runs pg_dump, and handles the original-database
        /// copies kept during restore.
        /// </summary>
        private readonly DatabaseHelper _databaseHelper;
        /// <summary>
        /// Extracts the migration history files and the dump files from the uploaded zip.
        /// </summary>
        private readonly InstallHelper _installHelper;
        /// <summary>
        /// The controller's own migrations helper, not BRITELIX.Utilities.MigrationsHelper; it
        /// checks whether the migrations recorded in the archive can be brought to the code's
        /// migrations.
        /// </summary>
        private readonly Helpers.MigrationsHelper _migrationsHelper;

        /// <summary>
        /// A shared logger instance, held once for all controller instances.
        /// </summary>
        private static readonly LoggingProvider _logger = LoggingProvider.Instance;
        /// <summary>
        /// Static, because controllers are created per request; one gate for the whole process
        /// makes the check-then-create of the lock file atomic, so two requests cannot both see no
        /// lock and both create one.
        /// </summary>
        private static readonly SemaphoreSlim _lockGate = new SemaphoreSlim(1, 1);


        /// <summary>
        /// All dependencies are resolved by the ASP.NET Core dependency injection container.
        /// </summary>
        public BackupAndRestoreController(BackupAndRestore backupAndRestore,
            DatabasesConfig dbConfig,
            DatabaseHelper databaseHelper,
            InstallHelper installHelper,
            Helpers.MigrationsHelper migrationsHelper)
        {
            _backupAndRestore = backupAndRestore;
            _dbConfig = dbConfig;
            _databaseHelper = databaseHelper;
            _installHelper = installHelper;
            _migrationsHelper = migrationsHelper;
        }

        /// <summary>
        /// Check if there are sufficient disk space for backing up multiple databases.
        /// </summary>
        /// <returns>
        /// An IActionResult containing the backup and restore response 
        /// indicating success or failure.
        /// </returns>
        /// An example of success response:
        ///
        ///     GET /control/backup_and_restore/check_min_disk_free_space_for_backup
        ///     Response (200):
        ///     {
        ///         "status": "success",
        ///         "message": "Success: sufficient disk space available for `db` backup and restore.",
        ///         "data": {
        ///             "min_disk_free_threshold_gb": 10,
        ///             "disk_free_gb": 20,
        ///             "zip_file_gb": 0.001,
        ///             "restore_buffer_gb": 10,
        ///             "estimated_extra_db_files_gb": 0,
        ///         }
        ///     }
        /// 
        /// An example of error responses:
        ///
        ///     GET /control/backup_and_restore/check_min_disk_free_space_for_backup
        ///     Response (200):
        ///     {
        ///         "status": "error",
        ///         "message": "Error: insufficient disk space available for backup/restore operation.",
        ///         "data": {
        ///             "min_disk_free_threshold_gb": 10,
        ///             "disk_free_gb": 12,
        ///             "zip_file_gb": 0.006055588,
        ///             "restore_buffer_gb": 10,
        ///             "estimated_extra_db_files_gb": 2.00222286,
        ///             "error_code": "BRC_CMD_insufficient_disk_space"
        ///         }
        ///     }
        /// 
        /// Other error responses:
        /// 400
        /// 401
        /// 500
        /// 
        /// </returns>
        /// <response code="200">OK</response>
        /// <response code="400">BadRequest</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">InternalError</response>
        [HttpGet("check_min_disk_free_space_for_backup")]
        [ProducesResponseType(typeof(string), 401)]
        [ProducesResponseType(typeof(string), 500)]
        [ProducesResponseType(typeof(ControlResponse), 200)]
        public async Task<IActionResult> GetCheckMinDiskFreeSpaceForBackup()
        {
            // The boolean outcome is discarded; success and failure both return 200, and the
            // status and error_code are carried in the body.
            var (_, response) = await _backupAndRestore.CheckForMinimumDiskSpaceForMultipleDbBackup();
            return Ok(response);
        }

        /// <summary>
        /// Backup a database.
        /// </summary>
        /// <param name="disk_free_space_check">Optional request param to disable/enable the `min disk free space available` check. Default value is `true` i.e Enable.</param>
        /// <returns>
        /// An IActionResult containing the backup and restore response 
        /// indicating success or failure.
        /// </returns>
        /// An example of success response:
        ///
        ///     GET /control/backup_and_restore/db
        ///     Response (200):
        ///     the zip archive with the database dumps (application/zip)
        /// 
        /// An example of error responses:
        ///
        ///     GET /control/backup_and_restore/db
        ///     Response (200):
        ///     {
        ///         "status": "error",
        ///         "message": "Error: insufficient disk space available for backup/restore operation.",
        ///         "data": {
        ///             "min_disk_free_threshold_gb": 10,
        ///             "disk_free_gb": 12,
        ///             "zip_file_gb": 0.006055588,
        ///             "restore_buffer_gb": 10,
        ///             "estimated_extra_db_files_gb": 2.00222286,
        ///             "error_code": "BRC_CMD_insufficient_disk_space"
        ///         }
        ///     }
        /// 
        /// Other error responses:
        /// 400
        /// 401
        /// 500
        /// 
        /// </returns>
        /// <response code="200">OK</response>
        /// <response code="400">BadRequest</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">InternalError</response>
        [HttpGet("db")]
        [ProducesResponseType(typeof(string), 401)]
        [ProducesResponseType(typeof(string), 500)]
        [ProducesResponseType(typeof(ControlResponse), 200)]
        public async Task<IActionResult> GetDbBackup([FromQuery] bool disk_free_space_check = true)
        {
            // A missing configuration is the only case here that returns 400; the error is logged
            // before the response is sent.
            if (_dbConfig == null)
            {
                _logger.LogWithCallerDetails(message: $"Invalid configuration values.",
                    level: Serilog.Events.LogEventLevel.Error
                );
                return BadRequest(new ControlResponseWithCode
                {
                    status = "error",
                    message = "Invalid configuration values.",
                    data = new ControlResponseCode
                    {
                        code = $"BRC_db_invalid_configurations",
                        description = $"Invalid configuration values."
                    }
                });
            }

            // When the check is on and fails, the disk-space error body is returned with 200,
            // before any lock is taken or service is touched.
            if (disk_free_space_check)
            {
                // Runs the same check as the check_min_disk_free_space_for_backup endpoint.
                var (checkDone, checkResponse) = await _backupAndRestore.CheckForMinimumDiskSpaceForMultipleDbBackup();
                if (!checkDone)
                {
                    // Nothing has been locked or stopped yet, so returning here needs no cleanup.
                    return Ok(checkResponse);
                }
            }

            // The master session id; it also names the work directory where dump files are
            // written, and it is passed to every script call as --master-session-id.
            var sessionId = App.GenerateSessionId;
            // The same lock path that restore uses, so a backup and a restore cannot overlap.
            var lockFile = LockHelper.DatabaseBackupAndRestoreLockFilePath;

            // Only the check and creation of the lock run under the gate; the gate is released
            // right after, and the lock file itself then guards the long-running work.
            await _lockGate.WaitAsync();
            try
            {
                // When another backup or restore holds the lock, its response is returned with 200
                // and no lock is created here.
                var (isSet, response) = await LockHelper.CheckLock(lockFile);
                if (isSet)
                {
                    // Returning inside the try still runs the finally, so the gate is released.
                    return Ok(response);
                }

                // From here until the delegate's finally deletes it, the lock file marks this
                // session as the owner.
                await LockHelper.CreateLock(sessionId, lockFile);
            }
            finally
            {
                // Released in finally, so an exception in CheckLock or CreateLock cannot leave the
                // gate held.
                _lockGate.Release();
            }

            // The local time formatted as year-month-day_hour-minute-second, using dashes and an
            // underscore and no colons, so it is valid in a file name.
            var stamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            var workDir = Session.SessionDir(sessionId);
            var zipFileName = $"db_backup_{stamp}.zip";
            // Captured by the delegate below; it becomes true only after the stop command has been
            // issued, so the finally restarts services only if they were stopped.
            bool servicesStopped = false;

            // The action returns the result object before this delegate runs; the archive is
            // written only when the result invokes the delegate with the response stream. The lock
            // created above is therefore deleted only by this delegate's finally block.
            Func<Stream, ActionContext, Task> fn = async (outputStream, context) =>
            {
                try
                {
                    // Applied migration ids are read from each service before the services are
                    // stopped, because they are fetched over the service's URL.
                    var dbsAppliedMigrationHistory = new Dictionary<string, IEnumerable<String>>();
                    foreach (var dbName in _dbConfig.DataBaseNames)
                    {
                        string serviceUrl = _databaseHelper.BuildServiceBaseUrlForDb(dbName);

                        // A database whose service returns null gets no entry in the dictionary,
                        // and so no migrations file in the archive.
                        IEnumerable<string>? migrations = await BRITELIX.Utilities.MigrationsHelper.GetMigrationsFromService(serviceUrl, BRITELIX.Utilities.MigrationsHelper.MigrationIdType.Applied);
                        if (migrations != null)
                        {
                            // Dictionary.Add throws on a duplicate key, so a database name listed
                            // twice in DataBaseNames ends here in the catch block.
                            dbsAppliedMigrationHistory.Add(dbName, migrations);
                        }
                    }

                    var sessionIdStopServices = App.GenerateSessionId;
                    // The stop mode excludes control-pyrunner, while the restart in finally uses
                    // yes-all.
                    var commandStopServices = $"./bodhi-apps.sh --session-id {sessionIdStopServices} --master-session-id {sessionId} --stop-services yes-all-except-control-pyrunner";

                    // OnProcessStarted records the script's process id in the lock file; when
                    // Process is null, 0 is written instead.
                    RunCmd.Execute(sessionIdStopServices, commandWithArguments: commandStopServices, workingDir: "/bodhi/run/current/scripts",
                        callbacks: new RunCmdCallbacks
                        {
                            OnProcessStarted = (runCmd) =>
                            {
                                LockHelper.UpdateLock(lockFile, runCmd.Process?.Id ?? 0).Wait();
                            },
                        }
                    );

                    // delete session files
                    Session.DeleteSessionDir(sessionIdStopServices);

                    // Set only after the stop command has been issued and its session directory
                    // deleted; an exception before this point skips the restart in finally.
                    servicesStopped = true;

                    // leaveOpen keeps the response stream open when the archive is disposed. The
                    // using declaration disposes the archive at the end of the try block, which
                    // writes the zip central directory before the finally restarts services.
                    using var archive = new ZipArchive(outputStream, ZipArchiveMode.Create, leaveOpen: true);

                    // An empty DataBaseNames list produces a zip with no entries.
                    if (_dbConfig.DataBaseNames.Length > 0)
                    {
                        foreach (var dbName in _dbConfig.DataBaseNames)
                        {
                            (bool success, string dumpFilePath) = await _databaseHelper.RunPgDump(dbName, workDir);
                            if (success)
                            {
                                // Only the file name is used as the entry name, so the archive is
                                // flat, with one dump per database at its root.
                                archive.CreateEntryFromFile(dumpFilePath, Path.GetFileName(dumpFilePath));
                            }
                            // The dump is deleted from the work directory whether or not pg_dump
                            // succeeded, once it is in the archive or has failed.
                            FileHelper.DeleteFile(dumpFilePath);

                            if (success)
                            {
                                // The migrations file is written only when the dump succeeded and
                                // the service returned a history earlier; otherwise the archive
                                // holds the dump alone.
                                var appliedMigrations = dbsAppliedMigrationHistory.ContainsKey(dbName) ? dbsAppliedMigrationHistory[dbName] : null;
                                if (appliedMigrations != null)
                                {
                                    (bool migsSuccess, string migrationsFilePath) = BRITELIX.Utilities.MigrationsHelper.SaveMigrationsToFile(appliedMigrations, workDir, dbName);
                                    // A failed save of the migrations file is not treated as an
                                    // error; the entry is simply left out.
                                    if (migsSuccess)
                                    {
                                        archive.CreateEntryFromFile(migrationsFilePath, Path.GetFileName(migrationsFilePath));
                                    }
                                    // The temporary migrations file is removed after it is copied
                                    // into the archive.
                                    FileHelper.DeleteFile(migrationsFilePath);
                                }
                            }
                            else
                            {
                                // A failed dump ends the whole backup; the catch block logs and
                                // rethrows, so the zip written so far is left incomplete, while
                                // the finally still restarts services and deletes the lock.
                                throw new Exception($"Failed to dump database {dbName}.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged here because the rethrow moves it out of the
                    // delegate, away from the action's own code.
                    _logger.LogWithCallerDetails(string.Empty,
                        level: Serilog.Events.LogEventLevel.Error,
                        exception: ex
                    );
                    throw;
                }
                finally
                {
                    // restart the services if they were stopped.
                    if (servicesStopped)
                    {
                        var sessionIdStartServices = App.GenerateSessionId;
                        // The restart uses yes-all and the same master session id, so the script
                        // runs are grouped under one backup session.
                        var commandStartServices = $"./bodhi-apps.sh --session-id {sessionIdStartServices} --master-session-id {sessionId} --start-services yes-all";

                        RunCmd.Execute(sessionIdStartServices, commandWithArguments: commandStartServices, workingDir: "/bodhi/run/current/scripts",
                            callbacks: new RunCmdCallbacks
                            {
                                OnProcessStarted = (runCmd) =>
                                {
                                    LockHelper.UpdateLock(lockFile, runCmd.Process?.Id ?? 0).Wait();
                                },
                            }
                        );
                        // delete session files
                        Session.DeleteSessionDir(sessionIdStartServices);
                    }

                    // The lock is deleted last, after the restart command, so no new backup or
                    // restore can start while services are coming back up.
                    await LockHelper.DeleteLock(lockFile);
                }
            };

            return new DownloadFileResultWithCallback("application/zip", fn)
            {
                FileDownloadName = zipFileName
            };
        }

        /// <summary>
        /// Check if there are sufficient disk space for restoring multiple databases.
        /// </summary>
        /// <param name="zip_file_in_bytes">Request query param to check if there are sufficient disk space to restore all multiple databases. Specify the zip archive file size in bytes. Default value is `0` i.e Disable.</param>
        /// <returns>
        /// An IActionResult containing the backup and restore response 
        /// indicating success or failure.
        /// </returns>
        /// An example of success response:
        ///
        ///     GET /control/backup_and_restore/check_min_disk_free_space_for_restore
        ///     Response (200):
        ///     {
        ///         "status": "success",
        ///         "message": "Success: sufficient disk space available for `db` backup and restore.",
        ///         "data": {
        ///             "min_disk_free_threshold_gb": 10,
        ///             "disk_free_gb": 20,
        ///             "zip_file_gb": 0.006055588,
        ///             "restore_buffer_gb": 10,
        ///             "estimated_extra_db_files_gb": 0.01244746,
        ///         }
        ///     }
        /// 
        /// An example of error responses:
        ///
        ///     GET /control/backup_and_restore/check_min_disk_free_space_for_restore
        ///     Response (200):
        ///     {
        ///         "status": "error",
        ///         "message": "Error: insufficient disk space available for backup/restore operation.",
        ///         "data": {
        ///             "min_disk_free_threshold_gb": 10,
        ///             "disk_free_gb": 12,
        ///             "zip_file_gb": 0.944055588,
        ///             "restore_buffer_gb": 10,
        ///             "estimated_extra_db_files_gb": 2.00222286,
        ///             "error_code": "BRC_CMD_insufficient_disk_space"
        ///         }
        ///     }
        /// 
        /// Other error responses:
        /// 400
        /// 401
        /// 500
        /// 
        /// </returns>
        /// <response code="200">OK</response>
        /// <response code="400">BadRequest</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">InternalError</response>
        [HttpGet("check_min_disk_free_space_for_restore")]
        [ProducesResponseType(typeof(string), 401)]
        [ProducesResponseType(typeof(string), 500)]
        [ProducesResponseType(typeof(ControlResponse), 200)]
        public IActionResult GetCheckMinDiskFreeSpaceForRestore([FromQuery] long zip_file_in_bytes = 0)
        {
            // With the default zip_file_in_bytes of 0, the zip size is taken as zero. Like the
            // backup check, the body is returned with 200 whatever the result.
            var (_, response) = _backupAndRestore.CheckZipFileForMinDiskSpaceForRestoreMultipleDbs(zip_file_in_bytes);
            return Ok(response);
        }

        /// <summary>
        /// Restore a database from a backup file.
        /// </summary>
        /// <param name="file">The backup file to restore the database from. This is a required parameter with Content-Type set to multipart/form-data.</param>
        /// <param name="disk_free_space_check">Optional request param to disable/enable the `min disk free space available` check. Default value is `true` i.e Enable.</param>
        /// <returns>
        /// An IActionResult containing the backup and restore response 
        /// indicating success or failure.
        /// </returns>
        /// An example of success response:
        ///
        ///     POST /control/backup_and_restore/db
        ///     Response (200):
        ///     {
        ///         "status": "success",
        ///         "message": "Success: database connectivity settings validated.",
        ///         "data": {
        ///             "code": "BRC_CMD_db_up",
        ///             "service": "service-ai"
        ///         }
        ///     }
        /// 
        /// An example of error responses:
        ///
        ///     POST /control/backup_and_restore/db
        ///     Response (200):
        ///     {
        ///         "status": "error",
        ///         "message": "Error: insufficient disk space available for backup/restore operation.",
        ///         "data": {
        ///             "min_disk_free_threshold_gb": 10,
        ///             "disk_free_gb": 12,
        ///             "zip_file_gb": 0.006055588,
        ///             "restore_buffer_gb": 10,
        ///             "estimated_extra_db_files_gb": 2.00222286,
        ///             "error_code": "BRC_CMD_insufficient_disk_space"
        ///         }
        ///     }
        /// 
        /// Other error responses:
        /// 400
        /// 401
        /// 500
        /// 
        /// </returns>
        /// <response code="200">OK</response>
        /// <response code="400">BadRequest</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">InternalError</response>
        [HttpPost("db")]
        [ProducesResponseType(typeof(string), 400)]
        [ProducesResponseType(typeof(string), 401)]
        [ProducesResponseType(typeof(string), 500)]
        [ProducesResponseType(typeof(ControlResponse), 200)]
        public async Task<IActionResult> RestoreDbFromBackup(IFormFile file, [FromQuery] bool disk_free_space_check = true)
        {
            // A missing or zero-length upload is rejected with 400 before any lock is taken.
            if (file == null || file.Length == 0)
            {
                _logger.LogWithCallerDetails(message: $"Invalid 'file' parameter, no file uploaded.",
                    level: Serilog.Events.LogEventLevel.Error
                );
                return BadRequest(new ControlResponseWithCode
                {
                    status = "error",
                    message = $"Error: invalid call parameters",
                    data = new ControlResponseCode
                    {
                        code = $"BRC_invalid_parameter",
                        description = $"invalid 'file' parameter, no file uploaded"
                    }
                });
            }

            // Names the session directory that holds the saved upload and the extracted files, and
            // it is passed to every script call.
            var sessionId = App.GenerateSessionId;
            var lockFile = LockHelper.DatabaseBackupAndRestoreLockFilePath;

            // Uses the same gate and lock file as backup, so only one backup or restore runs at a
            // time.
            await _lockGate.WaitAsync();
            try
            {
                var (isSet, response) = await LockHelper.CheckLock(lockFile);
                if (isSet)
                {
                    // The try/finally below has not been entered yet, so an existing lock owned by
                    // another operation is left in place.
                    return Ok(response);
                }

                await LockHelper.CreateLock(sessionId, lockFile);
            }
            finally
            {
                _lockGate.Release();
            }
            // Tells the finally block whether the start-services command must run.
            bool servicesStopped = false;
            var sessionDir = Session.SessionDir(sessionId);

            // A new GUID is used as the name on disk and only the uploaded extension is kept, so
            // the client's file name is used only for its extension.
            var zipFilePath = Path.Combine(sessionDir, Guid.NewGuid().ToString() + Path.GetExtension(file.FileName));
            // The migration history files and the dump files are both extracted into this one
            // directory, which the finally deletes.
            var extractionPath = Path.Combine(sessionDir, $"db");
            // Starts true and is only changed at the two later assignments, so any exit before the
            // first one still makes the finally call DeleteAllOriginalBackupDbs.
            var dbMigrationRequired = true;
            try
            {
                // save the uploaded file
                using (var stream = new FileStream(zipFilePath, FileMode.Create))
                {
                    // The upload is saved completely to disk before any checks, since the size and
                    // extension checks below work on the saved file.
                    await file.CopyToAsync(stream);
                }

                // A zero size after saving is treated the same as a failed save, and the error
                // comes back with 200.
                var (saveStatus, zipFileSize) = FileHelper.GetFileSize(zipFilePath);
                if (!saveStatus || zipFileSize == 0)
                {
                    _logger.LogWithCallerDetails(message: "Failed to save the uploaded file.",
                   level: Serilog.Events.LogEventLevel.Error
                   );
                    // return 200. error response json body.
                    return Ok(new ControlResponseWithCode
                    {
                        status = "error",
                        message = $"Error: failed to save the uploaded file",
                        data = new ControlResponseCode
                        {
                            code = $"BRC_failed_to_save_file",
                            description = $"failed to save the uploaded file"
                        }
                    });
                }

                // check if the file is a valid zip file
                if (!zipFilePath.ToLowerInvariant().EndsWith(".zip"))
                {
                    // Only the extension taken from the uploaded file name is checked, compared in
                    // lower case, so ".ZIP" passes; the contents are not inspected here.
                    _logger.LogWithCallerDetails(message: "Invalid file format, not a zip file.",
                        level: Serilog.Events.LogEventLevel.Error
                        );
                    return Ok(new ControlResponseWithCode
                    {
                        status = "error",
                        message = $"Error: invalid file format",
                        data = new ControlResponseCode
                        {
                            code = $"BRC_invalid_file_format",
                            description = "invalid file format, only zip files are allowed"
                        }
                    });
                }

                // This first check uses the size of the zip, before extraction; a second check
                // after extraction uses the total size of the dumps.
                if (disk_free_space_check)
                {
                    // check if there is enough disk space for restore operation.
                    var (restoreCheckDone, restoreCheckResponse) = _backupAndRestore.CheckZipFileForMinDiskSpaceForRestoreMultipleDbs(zipFileSize);
                    if (!restoreCheckDone)
                    {
                        // Returning inside the try runs the finally, which deletes the saved file
                        // and the lock.
                        return Ok(restoreCheckResponse);
                    }
                }

                var servicesCodeMigrationHistory = new Dictionary<string, IEnumerable<string>>();
                if (_dbConfig.DataBaseNames.Length > 0)
                {
                    foreach (var dbName in _dbConfig.DataBaseNames)
                    {
                        string serviceUrl = _databaseHelper.BuildServiceBaseUrlForDb(dbName);
                        // Code migration ids are the ones each service's code defines, while
                        // backup stores the applied ids; a service that returns null is left out
                        // of the dictionary.
                        var migrations = await BRITELIX.Utilities.MigrationsHelper.GetMigrationsFromService(serviceUrl, BRITELIX.Utilities.MigrationsHelper.MigrationIdType.Code);
                        if (migrations != null)
                        {
                            servicesCodeMigrationHistory.Add(dbName, migrations);
                        }
                    }
                }

                bool dbMigrationValidationDone = false;
                // When no migration history file is extracted, validation is skipped,
                // dbMigrationValidationDone stays false and dbMigrationRequired stays true.
                var (isMinMigrationExtractedSuccessfully, validationEFMigrationFilesExtractedNums) = _installHelper.ExtractEFMigrationsHistoryFilesFromZip(zipFilePath, extractionPath);
                if (isMinMigrationExtractedSuccessfully && validationEFMigrationFilesExtractedNums > 0)
                {
                    // Compares each database's migrations in the archive with its service's code
                    // migrations; an incompatible version returns the helper's error body before
                    // any service is stopped.
                    var (validationDone, dbsStatus, errMigrationResult) = _migrationsHelper.CheckIfAllDatabasesMigrationIsPossible(extractionPath, servicesCodeMigrationHistory);
                    if (!validationDone)
                    {
                        _logger.LogWithCallerDetails(message: "Restore package validation failed, incompatible database versions found.",
                            level: Serilog.Events.LogEventLevel.Error
                        );
                        return Ok(errMigrationResult);
                    }
                    dbMigrationValidationDone = true;
                    // Migration is required unless every database is UpToDate; for example,
                    // statuses {a: UpToDate, b: UpToDate} give false, while any other status for
                    // either gives true.
                    dbMigrationRequired = !dbsStatus.All(x => x.Value == BRITELIX.Utilities.MigrationsHelper.MigrationStatus.UpToDate);
                    _logger.LogWithCallerDetails(level: Serilog.Events.LogEventLevel.Error,
                        message: $"Restore package validation succeeded, compatible database versions found, dbMigrationRequired = {dbMigrationRequired}");
                }
                // A failed dump extraction throws, which the catch block turns into a 200 body
                // with BRC_internal_server_error.
                if (!_installHelper.ExtractDumpFilesFromZip(zipFilePath, extractionPath))
                {
                    _logger.LogWithCallerDetails(message: $"Not enough disk space to {zipFilePath}.",
                        level: Serilog.Events.LogEventLevel.Error
                    );
                    throw new Exception($"Not enough disk space to {zipFilePath}.");
                }
                // The zip is deleted as soon as its contents are extracted, so it no longer takes
                // disk space during the dump-size check and the restore.
                FileHelper.DeleteFile(zipFilePath);

                // No dumps, or dumps totalling 0 GB, end the restore with
                // BRC_db_missing_database_dump_files before any service is stopped.
                var (extractDone, dumpFilesTotalSizeGbs) = _installHelper.CheckForExtractedDumpFiles(extractionPath);
                if (!extractDone || dumpFilesTotalSizeGbs == 0)
                {
                    _logger.LogWithCallerDetails(message: "Restore package validation failed, incompatible database versions found.",
                        level: Serilog.Events.LogEventLevel.Error
                    );
                    return Ok(new ControlResponseWithCode
                    {
                        status = "error",
                        message = $"Error: restore package validation failed",
                        data = new ControlResponseCode
                        {
                            code = $"BRC_db_missing_database_dump_files",
                            description = $"missing database dump files for all or some databases"
                        }
                    });
                }

                if (disk_free_space_check)
                {
                    // check if the host machine has enough disk space for complete restore operation.
                    var (checkDone, checkResponse) = _backupAndRestore.CheckDbDumpsForMinDiskSpaceForRestoreMultipleDbs(dumpFilesTotalSizeGbs);
                    if (!checkDone)
                    {
                        return Ok(checkResponse);
                    }
                }

                // Kill the configured pgAdmin processes
                await _databaseHelper.KillPgAdminProcess(_dbConfig.Processes);

                // From here on, services are stopped; every later exit goes through the finally
                // block, which restarts them.
                var sessionIdStopServices = App.GenerateSessionId;
                var commandStopServices = $"./bodhi-apps.sh --session-id {sessionIdStopServices} --master-session-id {sessionId} --stop-services yes-all-except-control-pyrunner";

                RunCmd.Execute(sessionIdStopServices, commandWithArguments: commandStopServices, workingDir: "/bodhi/run/current/scripts",
                    callbacks: new RunCmdCallbacks
                    {
                        OnProcessStarted = (runCmd) =>
                        {
                            // The lock file is updated with the process id of each script run,
                            // with 0 when no process is available.
                            LockHelper.UpdateLock(lockFile, runCmd.Process?.Id ?? 0).Wait();
                        },
                    }
                );

                // delete session files
                Session.DeleteSessionDir(sessionIdStopServices);

                // Set right after the stop command, before the restore, so even a throwing restore
                // leads to a restart.
                servicesStopped = true;
                // Restores every dump found in the extraction directory; it receives the
                // validation results and the code migration ids, and reports whether new
                // migrations were applied.
                var (newMigrationsApplied, restoreResult) = await _backupAndRestore.RestoreMultipleDBs(extractionPath, dbMigrationRequired, dbMigrationValidationDone, servicesCodeMigrationHistory);
                // A null result counts as a failure, because its status is not "success".
                if (restoreResult?.status != "success")
                {
                    _logger.LogWithCallerDetails(message: "Failed to restore file databases from backup file.",
                        level: Serilog.Events.LogEventLevel.Error
                    );
                    return Ok(new ControlResponseWithCode
                    {
                        status = "error",
                        message = "Failed to restore file databases from backup file.",
                        data = new ControlResponseCode
                        {
                            code = (restoreResult?.data as ControlResponseCode)?.code ?? "internal_server_error",
                            description = (restoreResult?.data as ControlResponseCode)?.description ?? "Internal Server Error",
                        }
                    });
                }

                // From here on, the flag follows what the restore reports, and this value decides
                // whether the finally deletes the original database copies.
                dbMigrationRequired = newMigrationsApplied;
                if (dbMigrationRequired)
                {
                    var sessionIdAppsOpsMigrate = App.GenerateSessionId;
                    // Runs the migrate+seed database operations through the same script, under the
                    // same master session.
                    var commandAppsOpsMigrate = $"./bodhi-apps.sh --session-id {sessionIdAppsOpsMigrate} --master-session-id {sessionId} --execute-database-ops migrate+seed";

                    RunCmd.Execute(sessionIdAppsOpsMigrate, commandWithArguments: commandAppsOpsMigrate, workingDir: "/bodhi/run/current/scripts",
                        callbacks: new RunCmdCallbacks
                        {
                            OnProcessStarted = (runCmd) =>
                            {
                                LockHelper.UpdateLock(lockFile, runCmd.Process?.Id ?? 0).Wait();
                            },
                        }
                    );
                    // delete session files
                    Session.DeleteSessionDir(sessionIdAppsOpsMigrate);

                    // After migrate+seed, every database is checked against its service's code
                    // migrations.
                    var migrationCheckResult = await _databaseHelper.CheckIfAllDatabasesAreUpTodate(extractionPath, servicesCodeMigrationHistory);
                    if (migrationCheckResult.status == "success")
                    {
                        _logger.LogWithCallerDetails(message: "Restore package validation succeeded the migration validation check, all databases are up-to-date",
                            level: Serilog.Events.LogEventLevel.Information
                        );
                    }
                    else
                    {
                        // A failed check starts the path that puts back the original databases and
                        // returns BRC_db_failed_migration.
                        _logger.LogWithCallerDetails(message: "Restore package validation failed the migration validation check, try to restore to originals.",
                        level: Serilog.Events.LogEventLevel.Error
                        );

                        var sessionIdStopServices1 = App.GenerateSessionId;
                        // Services are stopped again before the originals are restored.
                        var commandStopServices1 = $"./bodhi-apps.sh --session-id {sessionIdStopServices1} --master-session-id {sessionId} --stop-services yes-all-except-control-pyrunner";

                        RunCmd.Execute(sessionIdStopServices1, commandWithArguments: commandStopServices1, workingDir: "/bodhi/run/current/scripts",
                            callbacks: new RunCmdCallbacks
                            {
                                OnProcessStarted = (runCmd) =>
                                {
                                    LockHelper.UpdateLock(lockFile, runCmd.Process?.Id ?? 0).Wait();
                                },
                            }
                        );

                        // delete session files
                        Session.DeleteSessionDir(sessionIdStopServices1);

                        // Keeps the flag set so that the finally restarts services after the
                        // originals are restored.
                        servicesStopped = true;

                        // When putting back the originals fails, that error result is returned as
                        // it is, instead of the generic migration failure.
                        var restoreToOriginalDbBackupResult = await _databaseHelper.RestoreAllOriginalDbs();
                        if (restoreToOriginalDbBackupResult.status == "error")
                        {
                            _logger.LogWithCallerDetails(message: "Failed to restore databases from original backup Dbs.",
                                level: Serilog.Events.LogEventLevel.Error
                                );
                            return Ok(restoreToOriginalDbBackupResult);
                        }

                        _logger.LogWithCallerDetails(message: "Failed to restore file databases from backup file with failed migration.",
                            level: Serilog.Events.LogEventLevel.Error
                        );
                        // The originals were restored, but the restore as a whole is reported as
                        // failed, with BRC_db_failed_migration.
                        return Ok(new ControlResponseWithCode
                        {
                            status = "error",
                            message = $"Failed to restore file databases from backup file with failed migration.",
                            data = new ControlResponseCode
                            {
                                code = $"BRC_db_failed_migration",
                                description = $"Failed to restore file databases from backup file with failed migration."
                            }
                        });
                    }
                }

                _logger.LogWithCallerDetails(message: "Success: all databases restored successfully.",
                    level: Serilog.Events.LogEventLevel.Information
                );
                // On success, the body is the restore result itself, not a new response.
                return Ok(restoreResult);
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails(string.Empty,
                    level: Serilog.Events.LogEventLevel.Error,
                    exception: ex
                );
                // Any exception in the restore path is logged and reported with 200 and
                // BRC_internal_server_error; the finally still cleans up.
                return Ok(new ControlResponseWithCode
                {
                    status = "error",
                    message = "Failed to restore file databases from backup file.",
                    data = new ControlResponseCode
                    {
                        code = "BRC_internal_server_error",
                        description = "Internal Server Error"
                    }
                });
            }
            finally
            {
                // The finally block runs in this order: remove the original copies when migration
                // was required, restart services when they were stopped, delete the files, and
                // delete the lock last.
                if (dbMigrationRequired)
                {
                    // The result is discarded, so a failure here does not change the response or
                    // stop the cleanup that follows.
                    _ = await _databaseHelper.DeleteAllOriginalBackupDbs();
                }

                if (servicesStopped)
                {
                    // make sure to properly restart the services if needed.
                    var sessionIdStartServices = App.GenerateSessionId;
                    // Restarts every service with yes-all, including the ones the stop mode left
                    // running.
                    var commandStartServices = $"./bodhi-apps.sh --session-id {sessionIdStartServices} --master-session-id {sessionId} --start-services yes-all";

                    RunCmd.Execute(sessionIdStartServices, commandWithArguments: commandStartServices, workingDir: "/bodhi/run/current/scripts",
                        callbacks: new RunCmdCallbacks
                        {
                            OnProcessStarted = (runCmd) =>
                            {
                                LockHelper.UpdateLock(lockFile, runCmd.Process?.Id ?? 0).Wait();
                            },
                        }
                    );
                    // delete session files
                    Session.DeleteSessionDir(sessionIdStartServices);
                }

                // The zip is deleted here as well, to cover exits that happen before its deletion
                // after extraction.
                FileHelper.DeleteFile(zipFilePath);
                FileHelper.DeleteDirectory(extractionPath);
                // The lock is removed last, so a new backup or restore can start only after
                // services are restarted and the session files are gone.
                await LockHelper.DeleteLock(lockFile);
            }
        }
    }
}
