/*
 * Holds the service's log and status text as compile-time string constants, grouped by area: disk
 * space checks, database backup and restore, software update, reports, command execution and its
 * output streams, file and folder handling, locks, EF migrations, and service start and stop.
 * Texts containing {0}, {1} and so on are .NET composite format strings, and a formatting call
 * fills those indexes by position. The rest are complete sentences used as they are. The class has
 * no state and no methods, so nothing depends on call order.
 */
namespace BRITELIX.ControlService.Constants;

public static class LogMessages
{
    /// <summary>
    /// Each generic operation message takes one argument; for example, formatting OperationFailed
    /// with "backup" gives "Operation failed: backup". These are const fields, so their values are
    /// copied into every compiled caller, and a changed text reaches other assemblies only after
    /// those assemblies are rebuilt.
    /// </summary>
    public const string OperationStarted = "Operation started: {0}";
    public const string OperationCompleted = "Operation completed: {0}";
    public const string OperationFailed = "Operation failed: {0}";
    public const string InvalidParameter = "Invalid parameter: {0}";
    public const string UnexpectedError = "Unexpected error occurred: {0}";
    /// <summary>
    /// A text with no braces is a fixed sentence; if it is still passed to string.Format with
    /// arguments, the arguments are ignored and the text comes out unchanged.
    /// </summary>
    public const string FailedToGetDiskSpace = "Failed to get the available disk free space, continue and hope for the best.";
    /// <summary>
    /// The single argument finishes the sentence after "to", so "unzip" gives "Not enough disk
    /// space to unzip.".
    /// </summary>
    public const string NotEnoughDiskSpace = "Not enough disk space to {0}.";
    /// <summary>
    /// Takes three positional arguments: the prefix before the colon, the word after "Database",
    /// and the word before "successfully". For example, "Restore", "main" and "renamed" give
    /// "Restore: Database main renamed successfully.". With fewer than three arguments,
    /// string.Format throws FormatException because index {2} has nothing to bind to.
    /// </summary>
    public const string DatabaseOperationSuccess = "{0}: Database {1} {2} successfully.";
    public const string DatabaseOperationError = "{0}: Error {1} database: {2}";
    /// <summary>
    /// Takes four arguments: the prefix, the word after "while", the word before "database", and
    /// the error text last.
    /// </summary>
    public const string DatabaseOperationErrorTryCatch = "{0}: A try-catch error occurred while {1} the {2} database: {3}";

    /// <summary>
    /// Takes two arguments: a prefix and the word that ends the sentence, so "Backup" and "dropped"
    /// give "Backup: Error not all databases were dropped".
    /// </summary>
    public const string NotAllDatabasesProcessed = "{0}: Error not all databases were {1}";
    public const string RestoreAllDatabasesCompleted = "All databases restored successfully: nothing to restore.";
    public const string ErrorNotAllTempNewDatabasesCreated = "Error not all temp_new empty databases were created.";
    public const string ErrorNotAllDatabasesRestored = "Error not all databases were restored to temp_new.";
    public const string ErrorIncompatibleDatabaseVersions = "Error incompatible database versions found";
    /// <summary>
    /// Takes one argument, printed after "dbMigrationRequired = ", so a bool true formats as "...
    /// dbMigrationRequired = True".
    /// </summary>
    public const string ErrorOnGetDbBackup = "Compatible database versions found, dbMigrationRequired = {0}";
    public const string ErrorNotAllSqlConnectionsDropped = "Error not all SQL connections were dropped.";
    public const string ErrorNotAllOriginalDatabasesRenamed = "Error: not all original databases were renamed to temp_old.";
    public const string ErrorNotAllTempNewDatabasesRenamed = "Error: not all temp_new databases were renamed to original.";

    public const string SuccessAllDatabasesRestored = "Success: all databases restored successfully.";

    public const string FailedToGetAvailableDiskSpace = "Failed to get the available disk free space?, continue and hope for the best.";

    public const string FailedToGetTotalSizeOfDatabases = "Failed to get the total size of the databases?, continue and hope for the best.";

    /// <summary>
    /// C# is case-sensitive, so this lower-case name is a separate member from NotEnoughDiskSpace
    /// above; this one is a complete sentence with no placeholder.
    /// </summary>
    public const string notEnoughDiskSpace = "Not enough disk space to store the dump files, exit GetDbBackup.";

    public const string MinimumFreeDiskSpaceCheckConstraintPassed = "Minimun free disk space check constraint was passed.";

    public const string NotEnoughDiskSpaceToUnzip = "Not enough disk space to unzip the uploaded file.";

    public const string NotEnoughDiskSpaceToRestore = "Not enough disk space to restore the DBs from dump files.";

    /// <summary>
    /// The backup, restore, upload and validation messages from here down to the restore-package
    /// texts are fixed sentences with no placeholders.
    /// </summary>
    public const string InvalidConfigValuesBackup = "Invalid configuration values.";
    public const string DiskSpaceCheckFailed = "Disk space check failed, not enough space for backup.";
    public const string BackupStarted = "Database backup started.";
    public const string BackupCompleted = "Database backup completed successfully.";
    public const string BackupFailed = "Database backup failed.";

    public const string RestoreStarted = "Database restore started.";
    public const string RestoreCompleted = "Database restore completed successfully.";
    public const string RestoreFailed = "Database restore failed.";

    public const string InvalidFileParameter = "Invalid 'file' parameter, no file uploaded.";
    public const string FailedToSaveUploadedFile = "Failed to save the uploaded file.";

    public const string InvalidFileFormat = "Invalid file format, not a zip file.";


    public const string RestorePackageValidationFailed = "Restore package validation failed, incompatible database versions found.";
    public const string FailedToRestoreFileDatabasesFromBackupFile = "Failed to restore file databases from backup file.";
    public const string FailedToRestoreFileDatabasesFromBackupFileWithFailedMigration = "Failed to restore file databases from backup file with failed migration.";
    public const string FailedToRestoreDatabasesFromOriginalBackupDbs = "Failed to restore databases from original backup Dbs.";
    public const string RestorePackageValidationFailedTheMigrationValidationCheck = "Restore package validation failed the migration validation check, try to restore to originals.";
    public const string RestorePackageValidationSucceededTheMigrationValidationCheck = "Restore package validation succeeded the migration validation check, all databases are up-to-date";


    /// <summary>
    /// Takes one argument, which is inserted after "for".
    /// </summary>
    public const string AnErrorOccurredDuringTheBackupFileExtractionProcess = "An error occurred during the backup file extraction process for {0}";
    /// <summary>
    /// Unlike ErrorOnGetDbBackup, this text has no placeholder and ends with "= ", so the value
    /// must be appended by concatenation: adding false gives "... dbMigrationRequired = False".
    /// Passing the value as a format argument would leave the text ending in "= ".
    /// </summary>
    public const string RestorePackageValidationSucceededCompatibleDatabaseVersionsFound = "Restore package validation succeeded, compatible database versions found, dbMigrationRequired = ";
    // Software-Update
    public const string UpdateCheckStarted = "Software update check started.";
    public const string UpdateCheckCompleted = "Software update check completed.";
    public const string UpdateCheckFailed = "Software update check failed.";
    public const string UpdateInstallStarted = "Software update installation started.";
    public const string UpdateInstallCompleted = "Software update installation completed.";
    public const string UpdateInstallFailed = "Software update installation failed.";
    public const string NotEnoughDiskSpaceToSaveApps = "Not enough disk space to save the applications.";
    public const string InvalidBodhiAppsInstall = "Error: the uploaded file is not a valid file for update software.";

    public const string IncompatibleDatabaseVersionsFound = "Error incompatible database versions found.";

    /// <summary>
    /// Takes one argument, which is placed after the dash.
    /// </summary>
    public const string ErrorOnUpdateBodhiApps = "Error on UpdateBodhiApps - {0}";

    // SystemReport
    public const string GenerateServiceReportFailed = "Failed to generate a report.";
    public const string InvalidServiceReportName = "Invalid 'serviceReportName' parameter.";
    public const string ReportNotFound = "Service Report not found.";

    /// <summary>
    /// Each output-logging error takes one argument, the error text after "error=". Each text names
    /// a different writer (CmdLog, CmdLogText, the RunCmdStreams stdout writer, or the stdout and
    /// stderr file and text targets), so the logged line shows which target failed.
    /// </summary>
    public const string ErrorWritingToCmdLog = "Error on WriteToCmdLog CmdLog?.WriteLine, with try-catch error={0}";
    public const string ErrorAppendingToCmdLogText = "Error on WriteToCmdLog CmdLogText?.AppendLine, with try-catch error={0}";
    public const string ErrorWritingToStdOutStream = "Error on WriteToStandardOut RunCmdStreams.StdOutStreamWriter.WriteAsync, with try-catch error={0}";
    public const string ErrorWritingToStdOutFile = "Error on WriteToStandardOut StandardOutputStream?.WriteLine, with try-catch error={0}";
    public const string ErrorAppendingToStdOutText = "Error on WriteToStandardOut StandardOutputText?.AppendLine, with try-catch error={0}";
    public const string ErrorWritingToStdErrFile = "Error on WriteToStandardError StandardErrorStream?.WriteLine, with try-catch error={0}";
    public const string ErrorAppendingToStdErrText = "Error on WriteToStandardError StandardErrorText?.AppendLine, with try-catch error={0}";

    /// <summary>
    /// Takes three arguments in order, the third following "in". Because placeholders are
    /// positional, swapping arguments swaps the words in the output instead of failing.
    /// </summary>
    public const string CommandExecutionStarted = "About to execute {0} {1} in {2}";
    public const string WorkingDirectoryNotFound = "WorkingDirectory={0} not found, abort cmd execution";
    /// <summary>
    /// Takes the session id first and the error text second.
    /// </summary>
    public const string ErrorExecutingCommand = "Error on ExecuteCmd for sessionId={0}, with try-catch error={1}";

    public const string ProcessStarted = "Started the execution process {0}";
    /// <summary>
    /// Takes a count, so 42 gives "WriteToStandardInput transferred 42 chars".
    /// </summary>
    public const string StandardInputTransferred = "WriteToStandardInput transferred {0} chars";
    /// <summary>
    /// Takes two arguments: the text after "process", then the exit code, so "job" and 0 give
    /// "Finished the execution process job, exit code: 0".
    /// </summary>
    public const string ProcessFinished = "Finished the execution process {0}, exit code: {1}";
    public const string ErrorFinishingExecution = "Error on FinishExecute, with try-catch error={0}";

    public const string ErrorAbortingProcess = "Error on abort process for sessionId={0}, with try-catch error={1}";

    /// <summary>
    /// The session errors put the session id before the error text; the file and folder variants
    /// add a leading argument for the file or dirPath, making three arguments in all.
    /// </summary>
    public const string ErrorGettingSessionStatus = "Error on getting status for sessionId={0}, with try-catch error={1}";
    public const string ErrorGettingSessionFile = "Error on getting file {0} for sessionId={1}, with try-catch error={2}";
    public const string ErrorDeletingSessionFolder = "Error on deleting folder with dirPath={0} for for sessionId={1}, with try-catch error={2}";

    public const string DatabaseBackupFileGenerated = "{0} database backup file generated successfully.";
    public const string ErrorGeneratingBackupFile = "Error generating backup file:{0}";
    public const string DatabaseConnectionsDropped = "Database {0} connections dropped successfully [if any].";
    public const string ErrorDroppingDatabaseConnections = "Error :{0}";
    /// <summary>
    /// Takes two arguments: the text after "for" and the error text after the colon.
    /// </summary>
    public const string ErrorDroppingDatabaseConnectionsTryCatch = "An error occurred while dropping a SQL connection for {0}: {1}";

    /// <summary>
    /// ProcessKilled places its first argument before a parenthesised ID, so "worker" and 1234 give
    /// "worker (ID: 1234)"; ProcessExited takes only one argument.
    /// </summary>
    public const string ProcessKilled = "{0} (ID: {1})";
    public const string ProcessExited = "Process {0} has been killed.";
    public const string ErrorKillingProcess = "An exception occurred while killing the process: {0}";

    /// <summary>
    /// The migration-history messages put the database label in {0}; the TryCatch variant takes a
    /// second argument for the error.
    /// </summary>
    public const string EFMigrationsHistoryDumped = "{0} __EFMigrationsHistory table dumped successfully.";
    public const string EFMigrationsHistoryNotFound = "{0} __EFMigrationsHistory table not found.";
    public const string ErrorDumpingEFMigrationsHistory = "Error dumping the __EFMigrationsHistory table : {0}";
    public const string ErrorDumpingEFMigrationsHistoryTryCatch = "An exception occurred while dumping the {0} table __EFMigrationsHistory: {1}";

    /// <summary>
    /// Takes two arguments: the name after "for" and a byte count, so "db1" and 8388608 give
    /// "Pg_database_size for db1 returned 8388608 bytes.".
    /// </summary>
    public const string DatabaseSize = "Pg_database_size for {0} returned {1} bytes.";
    public const string ErrorGettingDatabaseSize = "Error on pg_database_size for {0}: {1}";
    public const string ErrorGettingDatabaseSizeTryCatch = "An exception occurred while pg_database_size for {0}: {1}";

    public const string UnsupportedFileContentType = "Unsupported fileContent type={0}";

    /// <summary>
    /// Takes two arguments: the target after "to" and a number printed before "Length".
    /// </summary>
    public const string SuccessWritingFileContent = "Success on write file content to {0}, {1} Length";
    public const string FailedWritingFileContent = "Failed write file content to {0}, {1} Length";

    public const string ErrorWritingFileContent = "Error on write file content to {0}, with try-catch error={1}";
    public const string ErrorReadingFileContent = "Error on read file content to {0}, with try-catch error={1}";
    public const string ErrorEnumeratingFiles = "Error on enumerate files in {0}, with try-catch error={1}";

    public const string ErrorDeletingFile = "Error on delete file {0}, with try-catch error={1}";
    public const string ErrorGettingFileSize = "Error on get file size {0}, with try-catch error={1}";
    public const string ErrorGettingFolderSize = "Error on get folder size {0}, with try-catch error={1}";
    public const string ErrorDeletingDirectory = "Error on delete directory {0}, with try-catch error={1}";
    /// <summary>
    /// A fixed header of six tab-separated column titles; a row meant to line up under it needs the
    /// same six fields, in the same order, separated by tab characters.
    /// </summary>
    public const string FilesystemHeader = "Filesystem\tSize (bytes)\tUsed (bytes)\tAvail (bytes)\tUse%\tMounted on";

    public const string GenericError = "An error occurred: {0}";

    /// <summary>
    /// Takes two arguments: the text after "Db" and the destination path after "to:".
    /// </summary>
    public const string EfMigrationsHistoryFileExtracted = "Db {0} file extracted to: {1}";
    public const string ErrorExtractingEfMigrationsHistory = "An error occurred while extracting {0} from .zip file : {1}";
    public const string DbBackupFileExtracted = "Db backup file extracted to: {0}";
    public const string ErrorExtractingDbBackupFiles = "An error occurred while extracting db backup files from .zip file : {0}";
    public const string ErrorValidatingDatabaseFiles = "An error occurred while validating the database files : {0}";

    /// <summary>
    /// Each lock error takes one argument, the error text.
    /// </summary>
    public const string ErrorCheckingLock = "Error on CheckLock with try-catch error={0}";
    public const string ErrorCreatingLock = "Error on CreateLock with try-catch error={0}";
    public const string ErrorUpdatingLock = "Error on UpdateLock with try-catch error={0}";
    public const string ErrorDeletingLock = "Error on DeleteLock with try-catch error={0}";
    /// <summary>
    /// This name differs from ErrorDumpingEFMigrationsHistory only in the letter case of "Ef",
    /// which C# treats as a different member; unlike that one, it has no placeholder.
    /// </summary>
    public const string ErrorDumpingEfMigrationsHistory = "Error not all databases were able to dump the __EFMigrationsHistory table";

    public const string IncompatibleDatabaseVersionsFoundMigration = "Incompatible database versions found";
    /// <summary>
    /// Takes two arguments: a label, then the status value after "dbMigrationStatus=".
    /// </summary>
    public const string CheckMigrationStatus = "{0} dbMigrationStatus={1}";
    public const string AllDatabasesUpToDate = "All databases are up-to-date, no migration needed, yet if we apply the migration it will do nothing";
    public const string AllDatabasesCompatibleForUpMigration = "All databases are compatible for Up migration";
    public const string AllDatabasesCompatibleForDownMigration = "All databases are compatible for Down migration";
    public const string DownMigrationNotSupported = "Down migration is not supported";
    public const string MigrationPossible = "Success: it is possible to apply the migration";

    /// <summary>
    /// Takes one argument, the process ID.
    /// </summary>
    public const string ProcessDoesNotExist = "Process with ID {0} does not exist.";
    public const string ErrorRetrievingCommandLineArgs = "Error retrieving command-line arguments: {0}";

    /// <summary>
    /// Takes two arguments: the text after "for" and the error text after the colon.
    /// </summary>
    public const string ErrorGettingMigrationsFromAssembly = "A try-catch error occurred while getting migrations from assembly for {0} : {1}";

    /// <summary>
    /// The service lifecycle messages are fixed sentences with no placeholders.
    /// </summary>
    public const string ServiceStarted = "Service started successfully.";
    public const string ServiceStopped = "Service stopped successfully.";
    public const string ServiceFailedToStart = "Service failed to start.";
    public const string ServiceFailedToStop = "Service failed to stop.";
}
