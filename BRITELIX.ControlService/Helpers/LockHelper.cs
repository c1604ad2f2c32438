/*
 * Manages JSON lock files that stop certain long-running control operations from running twice at
 * once. A lock records the owning session, its creation time, an optional process id and a list of
 * temp directories. CreateLock writes a lock, UpdateLock rewrites it with a new process id and
 * update time, and DeleteLock removes it together with its temp and session directories. CheckLock
 * decides whether a lock still belongs to a live process and deletes it if not. CheckAllLocks runs
 * that check over the six fixed lock paths and keeps rechecking any lock still held in the
 * background.
 */
using System.Text.Json;
using BRITELIX.ControlService.Control;
using BRITELIX.ControlService.Model;
using BRITELIX.ErrorLogger;
using Serilog.Events;


namespace BRITELIX.ControlService.Helpers;
public static class LockHelper {
    private static readonly ILoggingProvider _logger = BRITELIX.ErrorLogger.LoggingProvider.Instance;

    /// <summary>
    /// All six paths share one locks directory and differ only by file name. CheckAllLocks lists
    /// them by hand, so a new lock path must also be added there to be checked.
    /// </summary>
    public static string ServiceReportLockFilePath => Sanitize.BuildPath("/bodhi/run/current", "sessions", "locks", "generate-service-report.json");
    public static string DatabaseBackupAndRestoreLockFilePath => Sanitize.BuildPath("/bodhi/run/current", "sessions", "locks", "database-backup-and-restore.json");
    public static string StartAndStopServicesLockFilePath => Sanitize.BuildPath("/bodhi/run/current", "sessions", "locks", "start-and-stop-services.json");
    public static string ReinitializeInstrumentLockFilePath => Sanitize.BuildPath("/bodhi/run/current", "sessions", "locks", "reinitialize-instrument.json");
    public static string ExecuteDatabaseOpsLockFilePath => Sanitize.BuildPath("/bodhi/run/current", "sessions", "locks", "execute-database-ops.json");
    public static string SoftwareUpdatesLockFilePath => Sanitize.BuildPath("/bodhi/run/current", "sessions", "locks", "software-updates.json");

    /// <summary>
    /// Reports duplicate=true only when a readable lock is held. A missing file or unreadable
    /// contents give false. Any exception gives true with an error response, so callers refuse to
    /// start rather than run next to a lock they could not read.
    /// </summary>
    public static async Task<(bool duplicate, ControlResponse result)> CheckLock(string lockFile) {
        try {
            if (!File.Exists(lockFile)) {
                return (false, new ControlResponseWithCode { status = "success", message = "lock file missing", data = new ControlResponseCode{code = "lock_file_missing", description = "lock file missing"} });
            }

            var (status, message) = await FileHelper.ReadFromFile(lockFile);
            // The contents must come back as a non-empty string. Anything else counts as no lock,
            // and the file is left on disk.
            if (!status || message.data is null || string.IsNullOrEmpty(message.data as string)) {
                return (false, new ControlResponseWithCode { status = "success", message = "lock file found but invalid", data = new ControlResponseCode{code = "not_a_duplicate", description = "lock file found but invalid"} });
            }

            var duplicate = true;
            LockData lockData = JsonSerializer.Deserialize<LockData>((string)message.data);
            // A processId of 0, the CreateLock default, means no process was recorded. Liveness
            // can't be checked then, so the lock counts as held until something deletes it.
            if (lockData.processId != 0) {
                duplicate = ProcessHelper.IsProcessRunning(lockData.processId, lockData.sessionId);
            }

            if (!duplicate) {
                // A stale lock is removed, along with its temp directories and session directory,
                // so the next caller can take the lock.
                await DeleteLock(lockFile, deleteTempDirs: true);
            }

            return (duplicate, new ControlResponseWithCode {
                status = duplicate ? "error" : "success",
                message = "Another session is " + (duplicate ? "" : "NOT ") + " in progress",
                data = new ControlResponseCode{code = duplicate ? "duplicate" : "not_a_duplicate", description = duplicate ? "Another session is in progress" : "No other session is in progress"}
            });
        } catch (Exception ex) {
            _logger.LogWithCallerDetails(string.Format("Error on CheckLock with try-catch error={0}", ex.Message), LogEventLevel.Error);
            return (true, new ControlResponseWithCode { status = "error", message = "Failed to CheckLock", data = new ControlResponseCode{code = "internal_server_error", description = "Internal Server Error"} });
        }
    }

    /// <summary>
    /// Writes over any file already at lockFile without checking it, so callers need CheckLock
    /// first to avoid replacing a live lock. Returns the write status, or false on an exception.
    /// </summary>
    public static async Task<bool> CreateLock(string sessionId, string lockFile, string[]? tempDirs = null, int processId = 0) {
        try {
            var lockData = new LockData {
                sessionId = sessionId,
                createDateTime = DateTime.UtcNow,
                processId = processId,
                tempDirs = tempDirs ?? []
            };
            var (status, message) = await FileHelper.WriteToFile(lockFile, JsonSerializer.Serialize(lockData, App.JsonSerializerOptions));
            return status;
        } catch (Exception ex) {
            _logger.LogWithCallerDetails(string.Format("Error on CreateLock with try-catch error={0}", ex.Message), LogEventLevel.Error);
            return false;
        }
    }

    /// <summary>
    /// Keeps sessionId, createDateTime and tempDirs from the stored lock and replaces only
    /// processId and updateDateTime. It never creates a lock: a missing or unreadable file returns
    /// false.
    /// </summary>
    public static async Task<bool> UpdateLock(string lockFile, int processId) {
        try {
            if (!File.Exists(lockFile)) {
                return false;
            }

            var (status, message) = await FileHelper.ReadFromFile(lockFile);
            if (!status || message.data is null || string.IsNullOrEmpty(message.data as string)) {
                return false;
            }

            LockData lockData = JsonSerializer.Deserialize<LockData>((string)message.data);
            (status, message) = await FileHelper.WriteToFile(lockFile, JsonSerializer.Serialize(new LockData {
                sessionId = lockData.sessionId,
                createDateTime = lockData.createDateTime,
                updateDateTime = DateTime.UtcNow,
                processId = processId,
                tempDirs = lockData.tempDirs
            }, App.JsonSerializerOptions));
            return status;
        } catch (Exception ex) {
            _logger.LogWithCallerDetails(string.Format("Error on UpdateLock with try-catch error={0}", ex.Message), LogEventLevel.Error);
            return false;
        }
    }

    /// <summary>
    /// Returns false and deletes nothing when the file is missing or its contents can't be read.
    /// With deleteTempDirs, each recorded temp directory and the lock's session directory are
    /// removed before the file.
    /// </summary>
    public static async Task<bool> DeleteLock(string lockFile, bool deleteTempDirs = true) {
        try {
            if (!File.Exists(lockFile)) {
                return false;
            }

            var (status, message) = await FileHelper.ReadFromFile(lockFile);
            if (!status || message.data is null || string.IsNullOrEmpty(message.data as string)) {
                return false;
            }

            if (deleteTempDirs) {
                LockData lockData = JsonSerializer.Deserialize<LockData>((string)message.data);
                if (lockData.tempDirs != null) {
                    foreach (var tempDir in lockData.tempDirs) {
                        FileHelper.DeleteDirectory(tempDir);
                    }
                }
                // The session directory is found from the sessionId stored in the lock, not from
                // the caller.
                Session.DeleteSessionDir(lockData.sessionId);
            }
            FileHelper.DeleteFile(lockFile);
            return true;
        } catch (Exception ex) {
            _logger.LogWithCallerDetails(string.Format("Error on DeleteLock with try-catch error={0}", ex.Message), LogEventLevel.Error);
            return false;
        }
    }

    /// <summary>
    /// Checks each lock in order. Because CheckLock deletes stale locks, this also clears locks
    /// left by processes that are no longer running.
    /// </summary>
    public static async Task CheckAllLocks() {
        string[] lockFiles = [
            ServiceReportLockFilePath,
            DatabaseBackupAndRestoreLockFilePath,
            StartAndStopServicesLockFilePath,
            ExecuteDatabaseOpsLockFilePath,
            SoftwareUpdatesLockFilePath,
            ReinitializeInstrumentLockFilePath
        ];
        foreach (var lockFile in lockFiles) {
            var (duplicate, controlResponse) = await CheckLock(lockFile);
            _logger.LogWithCallerDetails($"CheckLock: {Path.GetFileName(lockFile)}, {controlResponse.status} / {controlResponse.message} {(duplicate ? ", try again later" : "")}", LogEventLevel.Information);
            if (duplicate) {
                // For each lock still held, a background task rechecks up to 20 times, 3 seconds
                // apart, so for about 60 seconds in all. It stops early once the lock turns stale,
                // and that check deletes it. The task is not awaited, and a lock still held after
                // the last try is left in place.
                _ = Task.Run(async () => {
                    var cnt = 0;
                    while (cnt < 20) {
                        var (dup, cr) = await CheckLock(lockFile);
                        _logger.LogWithCallerDetails($"CheckLock: {Path.GetFileName(lockFile)}, {cr.status} / {cr.message} {(dup ? ", try again later" : "")}", LogEventLevel.Information);
                        if (!dup) {
                            break;
                        }
                        await Task.Delay(3000); // Wait for 3 seconds before retrying
                        cnt += 1;
                    }
                });
            }
        }
    }

}
