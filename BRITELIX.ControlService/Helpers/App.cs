/*
 * Shared constants for the control service: folder and file names for sessions, locks, installs,
 * runs and reports, the operation names, and the apps script and migration folders. It also
 * provides a generator for time-stamped session ids and shared JSON serializer options.
 */
using BRITELIX.ErrorLogger;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRITELIX.ControlService.Helpers;

public static class App
{
    public const string SessionsFolder = "sessions";
    public const string LocksFolder = "locks";
    public const string BodhiTmpSoftwareUpdatesFolder = "/tmp/bodhi/software-updates";
    public const string BodhiTmpFolder = "/tmp/bodhi/control";
    public const string BodhiInstallsCurrentFolder = "/bodhi/installs/current";
    public const string BodhiInstallsPreviousFolder = "/bodhi/installs/previous";
    public const string BodhiRunCurrentFolder = "/bodhi/run/current";
    public const string BodhiRunPreviousFolder = "/bodhi/run/previous";
    public const string BodhiReportsFolder = "/bodhi/reports";
    public const string BodhiRunScripts = "/bodhi/run/current/scripts";
    public const string GenerateServiceReport = "generate-service-report";
    public const string DatabaseBackupAndRestore = "database-backup-and-restore";
    public const string StartAndStopServices = "start-and-stop-services";
    public const string ReInitializeInstrument = "reinitialize-instrument";
    public const string ExecuteDatabaseOps = "execute-database-ops";
    public const string SoftwareUpdates = "software-updates";
    public const string InstallFileName = "install-file-name";  // used to track install file name
    public const string InstallationDatetimeFileName = "installation_datetime"; // used to track installation datetime
    public const string InstallVersionFileName = "version"; // used to track installed version

    public const string BodhiAppsScript = "./bodhi-apps.sh";
    public const string AppsFolder = "apps";
    public const string BodhiAppsScriptFolder = "bodhi-apps-scripts";
    public const string BodhiAppsMigrationFolder = "migrations";

    private static Random Random = new Random();

    public static string CurrentDateTimeStr
    {
        get
        {

            // Uses local time, with hyphens in place of colons and seven fractional-second digits,
            // so the string contains no colons and sorts in time order.
            return $"{DateTime.Now:yyyy-MM-ddTHH-mm-ss-fffffff}";
        }
    }

    /// <summary>
    /// Each read builds a new id: the timestamp, a hyphen, and a random number below 10000 padded
    /// to five digits. For example, 42 becomes "-00042", and the suffix always starts with 0.
    /// </summary>
    public static string GenerateSessionId => $"{CurrentDateTimeStr}" + (string.Format("-{0,5:D5}", Random.Next(10000)));

    /// <summary>
    /// Applies the same null-skipping rule as the controllers' JSON options; this is a mutable
    /// static field shared by every caller.
    /// </summary>
    public static JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    #region "File names"
    public const string SESSSIONID_FILE_NAME = "sessionid.txt";
    public const string PID_FILE_NAME = "pid.txt";
    public const string CMD_FILE_NAME = "cmd.txt";
    public const string STDOUT_FILE_NAME = "stdout.txt";
    public const string STDERR_FILE_NAME = "stderr.txt";
    #endregion


}
