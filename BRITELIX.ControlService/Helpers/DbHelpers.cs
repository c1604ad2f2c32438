/*
 * Runs PostgreSQL maintenance from the service by starting psql, pg_dump and pg_restore as child
 * processes, with server settings and tool paths taken from the injected database configuration.
 * Each command-line operation puts the shared host, port and user arguments first and passes the
 * password through PGPASSWORD. It then reads both output streams to the end, waits for exit and
 * treats exit code 0 as success; all of these operations except RunPgDump also turn exceptions
 * into a false result. The batch methods loop over the configured DataBaseNames in order, stop at
 * the first failing database and report a status and code in a ControlResponseWithCode. Sessions
 * on a database are terminated before it is dumped, dropped or created, and database names reach
 * SQL only through the quoting helpers.
 */
using BRITELIX.ControlService.Model;
using BRITELIX.ErrorLogger;
using BRITELIX.Utilities;
using Serilog.Events;
using System.Collections.Generic;
using System.Diagnostics;

namespace BRITELIX.ControlService.Helpers;

/// <summary>
/// Helper class for DB management
/// </summary>
public class DatabaseHelper
{
    /// <summary>
    /// Configuration source, read only by BuildServiceBaseUrlForDb to look up the service base
    /// URLs.
    /// </summary>
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Supplies the server host, port, user and password, the paths of the psql, pg_dump and
    /// pg_restore executables, and the DataBaseNames list that every batch method walks in order.
    /// </summary>
    private readonly DatabasesConfig _dbConfig;

    /// <summary>
    /// Static, so every DatabaseHelper instance writes through the same shared
    /// LoggingProvider.Instance.
    /// </summary>
    private static readonly ILoggingProvider _logger = LoggingProvider.Instance;

    /// <summary>
    /// Only stores the two dependencies; settings are read when each method runs, so a wrong path
    /// or host shows up at call time, not at construction.
    /// </summary>
    public DatabaseHelper(IConfiguration configuration, DatabasesConfig dbConfig)
    {
        _configuration = configuration;
        _dbConfig = dbConfig;
    }

    /// <summary>
    /// Quotes a value as a SQL string literal
    /// </summary>
    private static string QuoteLiteral(string value)
    {
        // Doubles each single quote so the value cannot end the literal early; for example O'Brien
        // becomes 'O''Brien'. Used wherever a database name is compared as a text value, as in
        // pg_stat_activity and pg_database_size.
        return "'" + value?.Replace("'", "''") + "'";
    }

    /// <summary>
    /// Quotes a value as a SQL identifier
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
        // Doubles each double quote and wraps the name, e.g. my"db becomes "my""db". A quoted
        // identifier keeps its exact case in PostgreSQL, so the name must match the stored
        // database name character for character, and names with hyphens such as app-idp are
        // accepted.
        return "\"" + name?.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Returns the host, port and user arguments shared by all PostgreSQL tools
    /// </summary>
    private string[] ConnectionArguments()
    {
        // Built fresh on each call and spread at the front of every tool's argument list; the
        // password is never an argument here but goes into each process's PGPASSWORD environment
        // variable.
        return ["-h", $"{_dbConfig.Host}", "-p", $"{_dbConfig.Port}", "-U", $"{_dbConfig.DbUser}"];
    }

    /// <summary>
    /// Builds and returns the base SERVICE url for a given database name
    /// </summary>
    /// <param name="dbName"></param>
    /// <returns></returns>
    public string BuildServiceBaseUrlForDb(string dbName)
    {
        // determine if we're dealing with the ApiService or IdentityProvider db [contains '-idp']
        string? baseUri = dbName.EndsWith("-idp")
            ? _configuration["Endpoints:IdentityProviderBaseUrl"]
            : _configuration["Endpoints:ApiBaseUrl"];

        // Only a name ending in "-idp" selects Endpoints:IdentityProviderBaseUrl: "billing-idp"
        // does, while "billing-idp_temp_old" and all other names use Endpoints:ApiBaseUrl. Only
        // the selected key has to be present for this call to return.
        if (baseUri == null)
        {
            throw new Exception(
                "missing Endpoints:IdentityProviderBaseUrl and/or Endpoints:ApiBaseUrl configuration");
        }

        return baseUri;
    }


    /// <summary>
    /// Returns the corresponding database compressed backup file nale for a given database name
    /// </summary>
    /// <param name="dbName"></param>
    /// <returns></returns>
    public string BackupFileNameFromDbName(string dbName)
    {
        // Shared naming rule for backup files: "shop" gives db_shop.custom, the .custom ending
        // matching the custom archive format RunPgDump requests with -F c.
        return $"db_{dbName}.custom";
    }

    /// <summary>
    /// Run the PgDumpExe to create a backup of a give database
    /// </summary>
    /// <param name="dbName"></param>
    /// <param name="outputDirectory"></param>
    /// <returns></returns>
    public async Task<(bool, string)> RunPgDump(string dbName, string outputDirectory)
    {
        // Sessions on the database are terminated before dumping; the boolean result is not
        // checked, so the dump goes ahead even if that step failed.
        await DropDatabaseConnections(dbName);

        // e.g. outputDirectory /var/backups and dbName shop give /var/backups/db_shop.custom.
        string outputPath = Path.Combine(outputDirectory, BackupFileNameFromDbName(dbName));

        // -F c writes the compressed custom archive that RunPgRestore reads, -b includes large
        // objects, -v sends progress messages to standard error, and the database name comes last
        // as pg_dump's positional argument.
        string[] arguments = [.. ConnectionArguments(),
                              "-F", "c", "-b", "-v",
                              "-f", outputPath, dbName];

        // The working directory is set to /tmp so the tool starts in a directory it can enter
        // instead of inheriting the service's own.
        var processInfo = new ProcessStartInfo
        {
            FileName = _dbConfig.PgDumpPath,
            WorkingDirectory = "/tmp", // https://stackoverflow.com/questions/36310640/what-does-could-not-change-directory-to-home-postgres-means
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            EnvironmentVariables =
            {
                ["PGPASSWORD"] = _dbConfig.DbPassword
            }
        };
        // ArgumentList hands each element over as a separate argument with no shell or quote
        // parsing, so paths and SQL containing spaces or quotes reach the tool unchanged.
        foreach (var argument in arguments)
            processInfo.ArgumentList.Add(argument);

        using Process process = new Process { StartInfo = processInfo };

        // Start throws if PgDumpPath cannot be launched; with no try/catch in this method that
        // exception reaches the caller instead of becoming a false result.
        process.Start();

        // Both pipes are drained at the same time before waiting for exit; if one were left
        // unread, a child writing a lot of output (verbose mode writes much to standard error)
        // could fill that pipe, block, and keep WaitForExitAsync from completing.
        var outputTask = process.StandardOutput.ReadToEndAsync();
        var errorTask = process.StandardError.ReadToEndAsync();

        await Task.WhenAll(outputTask, errorTask);

        await process.WaitForExitAsync();

        // Success is decided only by exit code 0; the path is returned in both branches, so
        // callers must check the flag before using the file.
        if (process.ExitCode == 0)
        {
            _logger.LogWithCallerDetails($"{dbName} database backup file generated successfully.", LogEventLevel.Information);
            return (true, outputPath);
        }
        else
        {
            // errorTask has already completed in WhenAll, so this await only fetches its text for
            // the log.
            var error = await errorTask;
            _logger.LogWithCallerDetails($"Error generating backup file:{error}", LogEventLevel.Error);
            return (false, outputPath);
        }
    }

    // deletes ALL existing backup databases [name + "_temp_old"]
    public async Task<ControlResponse> DeleteAllOriginalBackupDbs()
    {
        // Counts consecutive successes; the loop stops at the first failure, so later databases
        // are not attempted and the count stays below the list length.
        int dbCount = 0;
        foreach (var dbName in _dbConfig.DataBaseNames)
        {
            // e.g. a configured name shop targets shop_temp_old. Because DropDatabase uses IF
            // EXISTS, a backup copy that is absent still counts as dropped.
            string tempDbName = $"{dbName}_temp_old";
            var isDbDropped = await DropDatabase(tempDbName);
            if (!isDbDropped)
                break;
            dbCount++;
        }

        // With an empty DataBaseNames list the count and length are both zero, so success is
        // reported without any command being run.
        if (dbCount != _dbConfig.DataBaseNames.Length)
        {
            _logger.LogWithCallerDetails($"{nameof(DeleteAllOriginalBackupDbs)}: Error not all databases were dropped", LogEventLevel.Error);
            // One error code covers any shortfall; which database failed is only visible in the
            // log written by DropDatabase.
            return new ControlResponseWithCode
            {
                status = "error",
                message = "Error: not all database were dropped",
                data = new ControlResponseCode
                {
                    code = "db_not_all_databases_dropped",
                    description = "not all database were dropped"
                }
            };
        }
        return new ControlResponseWithCode
        {
            status = "success",
            message = "all original backup databases dropped successfully",
            data = new ControlResponseCode
            {
                code = "db_all_original_backup_databases_dropped",
                description = "all original backup databases dropped successfully"
            }
        };
    }

    /// <summary>
    /// Restores ALL original databases by: drop _all_ db connections [CREATE DATABASE will fail otherwise], 
    /// drop existing originals, rename "_temp_old" databases
    /// </summary>
    /// <returns></returns>
    public async Task<ControlResponse> RestoreAllOriginalDbs()
    {
        // Three phases run in order, each stopping at its first failure and returning an error
        // before the next phase starts. Changes made by earlier phases stay in place. For names
        // [shop, shop-idp]: sessions on shop and shop-idp are terminated, both databases are
        // dropped, then shop_temp_old is renamed to shop and shop-idp_temp_old to shop-idp.
        int dbCount = 0;
        // drop all DB connections
        foreach (var dbName in _dbConfig.DataBaseNames)
        {
            var isDbConnectionDropped = await DropDatabaseConnections(dbName);
            if (!isDbConnectionDropped)
                break;
            dbCount++;
        }
        if (dbCount != _dbConfig.DataBaseNames.Length)
        {
            // not all database connections were dropped
            _logger.LogWithCallerDetails($"{nameof(RestoreAllOriginalDbs)}: Error not all databases were {"SQL connections were dropped"}", LogEventLevel.Error);
            // Returned before any drop, so the only change so far is the terminated sessions.
            return new ControlResponseWithCode
            {
                status = "error",
                message = "Error: not all SQL connections were dropped",
                data = new ControlResponseCode
                {
                    code = "db_not_all_SQL_connections_dropped",
                    description = "not all SQL connections were dropped"
                }
            };
        }

        // drop all databases
        dbCount = 0;
        // Dropping relies on the sessions ended in phase one; a client that reconnects in between
        // makes DROP DATABASE fail and ends the restore here.
        foreach (var dbName in _dbConfig.DataBaseNames)
        {
            var isDbDropped = await DropDatabase(dbName);
            if (!isDbDropped)
                break;
            dbCount++;
        }
        if (dbCount != _dbConfig.DataBaseNames.Length)
        {
            // not all databases were dropped
            _logger.LogWithCallerDetails($"{nameof(RestoreAllOriginalDbs)}: Error not all databases were {"dropped"}", LogEventLevel.Error);
            // Some originals may already be dropped at this point, and none has been renamed.
            return new ControlResponseWithCode
            {
                status = "error",
                message = "Error: not all database were dropped",
                data = new ControlResponseCode
                {
                    code = "db_not_all_databases_dropped",
                    description = "not all database were dropped"
                }
            };
        }
        // rename "_temp_old" databases
        dbCount = 0;
        // Renaming comes only after all originals are gone because ALTER DATABASE ... RENAME TO
        // fails while the target name is still taken. Sessions on the _temp_old databases are not
        // terminated here, and RenameDatabase fails if any remain.
        foreach (var dbName in _dbConfig.DataBaseNames)
        {
            var tempDbName = $"{dbName}_temp_old";
            var isDbDropped = await RenameDatabase(tempDbName, dbName);
            if (!isDbDropped)
                break;
            dbCount++;
        }
        if (dbCount != _dbConfig.DataBaseNames.Length)
        {
            // not all temp_old databases were renamed to original
            _logger.LogWithCallerDetails($"{nameof(RestoreAllOriginalDbs)}: Error not all databases were {"temp_old databases were renamed to original"}", LogEventLevel.Error);
            // Every original is gone by now, and some _temp_old databases may already carry their
            // original names.
            return new ControlResponseWithCode
            {
                status = "error",
                message = "Error: not all temp_old databases were renamed to original",
                data = new ControlResponseCode
                {
                    code = "db_not_all_temp_old_databases_renamed_to_original",
                    description = "not all temp_old databases were renamed to original"
                }
            };
        }
        return new ControlResponseWithCode
        {
            status = "success",
            message = "all original databases restored successfully",
            data = new ControlResponseCode
            {
                code = "db_all_original_databases_restored",
                description = "all original databases restored successfully"
            }
        };

    }

    /// <summary>
    /// Drop all existing connections to the given database
    /// </summary>
    /// <param name="dbName"></param>
    /// <returns></returns>
    public async Task<bool> DropDatabaseConnections(string dbName)
    {
        try
        {
            // pg_terminate_backend ends every session on the named database except the one running
            // this statement (pid <> pg_backend_pid()). With no -d argument psql connects to its
            // default database, which libpq derives from the user name.
            string sqlCommand = $"SELECT pg_terminate_backend(pg_stat_activity.pid) FROM pg_stat_activity " +
                $"WHERE datname = {QuoteLiteral(dbName)} AND pid<> pg_backend_pid();";

            string[] arguments = [.. ConnectionArguments(), "-c", sqlCommand];

            var processInfo = new ProcessStartInfo
            {
                FileName = _dbConfig.PgPsSQLPath,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                EnvironmentVariables =
                {
                    ["PGPASSWORD"] = _dbConfig.DbPassword
                }
            };
            foreach (var argument in arguments)
                processInfo.ArgumentList.Add(argument);

            using Process process = new Process { StartInfo = processInfo };
            process.Start();

            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();

            await Task.WhenAll(outputTask, errorTask);

            await process.WaitForExitAsync();

            // The exit code is 0 even when no session matched, because the query then just returns
            // no rows; success means none are left, not that some were ended.
            if (process.ExitCode == 0)
            {
                _logger.LogWithCallerDetails($"Database {dbName} connections dropped successfully [if any].", LogEventLevel.Information);
                return true;
            }
            else
            {
                var error = await errorTask;
                _logger.LogWithCallerDetails($"Error :{error}", LogEventLevel.Error);
                return false;
            }
        }
        catch (Exception ex)
        {
            // Any exception, e.g. PgPsSQLPath not naming a runnable file, is logged and turned
            // into false, so the batch loops stop at this database.
            _logger.LogWithCallerDetails($"An error occurred while dropping a SQL connection for {dbName}: {ex.Message}", LogEventLevel.Error);
            return false;
        }
    }


    /// <summary>
    /// Drop the given database
    /// </summary>
    /// <param name="dbName"></param>
    /// <returns></returns>
    public async Task<bool> DropDatabase(string dbName)
    {
        try
        {
            // IF EXISTS makes dropping an absent database succeed with exit code 0; the command
            // still fails while other sessions are connected, which is why sessions are terminated
            // first.
            string sqlCommand = $"DROP DATABASE IF EXISTS {QuoteIdentifier(dbName)};";

            string[] arguments = [.. ConnectionArguments(), "-c", sqlCommand];

            var processInfo = new ProcessStartInfo
            {
                FileName = _dbConfig.PgPsSQLPath,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                EnvironmentVariables =
                {
                    ["PGPASSWORD"] = _dbConfig.DbPassword
                }
            };
            foreach (var argument in arguments)
                processInfo.ArgumentList.Add(argument);

            using Process process = new Process { StartInfo = processInfo };
            process.Start();

            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();

            await Task.WhenAll(outputTask, errorTask);

            await process.WaitForExitAsync();

            if (process.ExitCode == 0)
            {
                _logger.LogWithCallerDetails($"{nameof(DropDatabase)}: Database {dbName} {"dropped"} successfully.", LogEventLevel.Information);
                return true;
            }
            else
            {
                var error = await errorTask;
                _logger.LogWithCallerDetails($"{nameof(DropDatabase)}: Error {"dropping"} database: {error}", LogEventLevel.Error);
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails($"{nameof(DropDatabase)}: A try-catch error occurred while {"dropping"} the {dbName} database: {ex.Message}", 
                LogEventLevel.Error);
            return false;
        }
    }

    /// <summary>
    /// Creates a new database [after dropping all connections and the existing db if it exists]
    /// </summary>
    /// <param name="dbName"></param>
    /// <returns></returns>
    public async Task<bool> CreateDatabase(string dbName)
    {
        // The steps must run in this order: sessions, then the old database, then CREATE. The
        // results of the first two calls are not checked; if the old database survives, CREATE
        // DATABASE fails on the existing name and the exit-code check below returns false.
        try
        {
            // drop any existing connection to it
            await DropDatabaseConnections(dbName);

            // drop the database if already exists
            await DropDatabase(dbName);

            // Created with server defaults, owned by the connecting DbUser.
            string sqlCommand = $"CREATE DATABASE {QuoteIdentifier(dbName)};";

            string[] arguments = [.. ConnectionArguments(), "-c", sqlCommand];

            var processInfo = new ProcessStartInfo
            {
                FileName = _dbConfig.PgPsSQLPath,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                EnvironmentVariables =
                {
                    ["PGPASSWORD"] = _dbConfig.DbPassword
                }
            };
            foreach (var argument in arguments)
                processInfo.ArgumentList.Add(argument);

            using Process process = new Process { StartInfo = processInfo };
            process.Start();

            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();

            await Task.WhenAll(outputTask, errorTask);

            await process.WaitForExitAsync();

            if (process.ExitCode == 0)
            {
                _logger.LogWithCallerDetails($"{nameof(CreateDatabase)}: Database {dbName} {"created"} successfully.", LogEventLevel.Information);
                return true;
            }
            else
            {
                var error = await errorTask;
                _logger.LogWithCallerDetails($"{nameof(CreateDatabase)}: Error {"creating"} database: {error}", LogEventLevel.Error);
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails($"{nameof(CreateDatabase)}: A try-catch error occurred while {"creating"} the {dbName} database: {ex.Message}",
                    LogEventLevel.Error);
            return false;
        }
    }

    /// <summary>
    /// Rename a given database
    /// </summary>
    /// <param name="oldDbName"></param>
    /// <param name="newDbName"></param>
    /// <returns></returns>
    public async Task<bool> RenameDatabase(string oldDbName, string newDbName)
    {
        try
        {
            // Both names are quoted, so renaming shop_temp_old to shop sends ALTER DATABASE
            // "shop_temp_old" RENAME TO "shop";.
            string sqlCommand = $"ALTER DATABASE {QuoteIdentifier(oldDbName)} RENAME TO {QuoteIdentifier(newDbName)};";

            // PostgreSQL refuses to rename a database while sessions are connected to it,
            // including this one, so -d postgres connects to the postgres maintenance database
            // instead.
            string[] arguments = [.. ConnectionArguments(), "-d", "postgres", "-c", sqlCommand];

            var processInfo = new ProcessStartInfo
            {
                FileName = _dbConfig.PgPsSQLPath,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                EnvironmentVariables =
                {
                    ["PGPASSWORD"] = _dbConfig.DbPassword
                }
            };
            foreach (var argument in arguments)
                processInfo.ArgumentList.Add(argument);

            using Process process = new Process { StartInfo = processInfo };
            process.Start();

            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();

            await Task.WhenAll(outputTask, errorTask);

            await process.WaitForExitAsync();

            if (process.ExitCode == 0)
            {
                _logger.LogWithCallerDetails($"{nameof(RenameDatabase)}: Database {oldDbName} {"renamed to " + newDbName} successfully.", LogEventLevel.Information);
                return true;
            }
            else
            {
                var error = await errorTask;
                _logger.LogWithCallerDetails($"{nameof(RenameDatabase)}: Error {"renaming"} database: {error}", LogEventLevel.Error);
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails($"{nameof(RenameDatabase)}: A try-catch error occurred while {"renaming"} the {$"{oldDbName} to {newDbName}"} database: {ex.Message}",
                    LogEventLevel.Error);
            return false;
        }
    }

    /// <summary>
    /// Restore a database from a given (full) local file path
    /// </summary>
    /// <param name="dbName"></param>
    /// <param name="dumpFilePath"></param>
    /// <returns></returns>
    public async Task<bool> RunPgRestore(string dumpFilePath, string dbName)
    {
        try
        {
            // -d names an existing target database to restore into; it is not created here, so it
            // has to exist already, e.g. made by CreateDatabase. -j 4 runs four parallel jobs,
            // which pg_restore supports for custom-format archives like those RunPgDump writes.
            // The file path is the first parameter, the database name the second.
            string[] createDbArguments = [.. ConnectionArguments(), "-d", dbName, "-F", "c", "-j", "4", "-v", dumpFilePath];

            var processInfo = new ProcessStartInfo
            {
                FileName = _dbConfig.PgRestorePath,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                EnvironmentVariables =
                {
                    ["PGPASSWORD"] = _dbConfig.DbPassword
                }
            };
            foreach (var argument in createDbArguments)
                processInfo.ArgumentList.Add(argument);

            using Process process = new Process { StartInfo = processInfo };
            process.Start();

            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();

            await Task.WhenAll(outputTask, errorTask);

            await process.WaitForExitAsync();

            // Exit code 0 is the only success test; a nonzero exit is logged with the tool's
            // standard error and returned as false.
            if (process.ExitCode == 0)
            {
                _logger.LogWithCallerDetails($"{nameof(RunPgRestore)}: Database {dbName} {"restored"} successfully.", LogEventLevel.Information);
                return true;
            }
            else
            {
                var error = await errorTask;
                _logger.LogWithCallerDetails($"{nameof(RunPgRestore)}: Error {"restoring"} database: {error}", LogEventLevel.Error);
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails($"{nameof(RunPgRestore)}: A try-catch error occurred while {"restoring"} the {dbName} database: {ex.Message}",
                    LogEventLevel.Error);
            return false;
        }

    }

    /// <summary>
    /// Kills every running process whose name matches any entry of AllProcesses, waiting for each
    /// to exit. GetProcessesByName matches the process name without path or extension. A failure on
    /// one process, such as one that exited in the meantime or one this service may not end, is
    /// logged, and the loop goes on with the rest.
    /// </summary>
    public async Task KillPgAdminProcess(string[] AllProcesses)
    {
        foreach (var processName in AllProcesses)
        {
            Process[] processes = Process.GetProcessesByName(processName);

            foreach (Process process in processes)
            {
                try
                {
                    // Logged before Kill so the name and id are recorded while the process still
                    // exists.
                    _logger.LogWithCallerDetails($"{process.ProcessName} (ID: {process.Id})", LogEventLevel.Information);
                    process.Kill();
                    await process.WaitForExitAsync();
                    _logger.LogWithCallerDetails($"Process {process.Id} has been killed.", LogEventLevel.Information);
                }
                catch (Exception ex)
                {
                    _logger.LogWithCallerDetails($"An exception occurred while killing the process: {ex.Message}", LogEventLevel.Error);
                }
            }
        }
    }

    /// <summary>
    /// Extract the __EFMigrationsHistory dump from a given DB and store it in a file with the given path 
    /// </summary>
    /// <param name="historyFilePath"></param>
    /// <param name="dbName"></param>
    /// <returns></returns>
    public async Task<bool> ExtractEFMigrationsHistoryFromDb(string historyFilePath, string dbName)
    {
        try
        {
            // Reads only the MigrationId column; the quoted names keep the mixed-case names of the
            // EF Core history table.
            string sqlCommand = "SELECT \"MigrationId\" FROM \"__EFMigrationsHistory\";";

            // -d selects the database to read from, and -t prints rows only, without header,
            // column line or row-count footer, so the saved file holds just the migration ids, one
            // per line.
            string[] arguments = [.. ConnectionArguments(), "-d", dbName, "-t", "-c", sqlCommand];

            var processInfo = new ProcessStartInfo
            {
                FileName = _dbConfig.PgPsSQLPath,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                EnvironmentVariables =
                {
                    ["PGPASSWORD"] = _dbConfig.DbPassword
                }
            };
            foreach (var argument in arguments)
                processInfo.ArgumentList.Add(argument);

            using Process process = new Process { StartInfo = processInfo };
            process.Start();

            var resultTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();

            await Task.WhenAll(resultTask, errorTask);
            await process.WaitForExitAsync();

            if (process.ExitCode == 0)
            {
                _logger.LogWithCallerDetails($"{dbName} __EFMigrationsHistory table dumped successfully.", LogEventLevel.Information);
                // The file is written only after exit code 0, and replaces any existing file at
                // historyFilePath.
                File.WriteAllText(historyFilePath, await resultTask);
                return true;
            }
            else
            {
                var migrationResult = await resultTask;
                var error = await errorTask;
                // A failure with no output and an error text containing "does not exist" is
                // treated as a database with no migrations: an empty file is written and true is
                // returned. That text matches a missing __EFMigrationsHistory table and also a
                // missing database, so both give an empty history.
                if (string.IsNullOrEmpty(migrationResult) && error.Contains("does not exist"))
                {
                    _logger.LogWithCallerDetails($"{dbName} __EFMigrationsHistory table not found.", LogEventLevel.Error);
                    File.WriteAllText(historyFilePath, "");
                    return true;
                }
                // Any other failure returns false without writing the file.
                _logger.LogWithCallerDetails($"Error dumping the __EFMigrationsHistory table : {error}", LogEventLevel.Error);
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails($"An exception occurred while dumping the {dbName} table __EFMigrationsHistory: {ex.Message}", LogEventLevel.Error);
            return false;
        }
    }

    /// <summary>
    /// Get the db size (in bytes) for the given database
    ///     NOTE: not very performant for large databases
    /// </summary>
    /// <param name="dbName"></param>
    /// <returns></returns>
    public async Task<(bool, long)> GetDatabaseSizeInBytes(string dbName)
    {
        try
        {
            // pg_database_size receives the name as a text literal here, so QuoteLiteral is used
            // rather than QuoteIdentifier.
            string sqlCommand = "SELECT pg_database_size(" + QuoteLiteral(dbName) + ");";

            string[] arguments = [.. ConnectionArguments(), "-t", "-c", sqlCommand];

            var processInfo = new ProcessStartInfo
            {
                FileName = _dbConfig.PgPsSQLPath,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                EnvironmentVariables =
                {
                    ["PGPASSWORD"] = _dbConfig.DbPassword
                }
            };
            foreach (var argument in arguments)
                processInfo.ArgumentList.Add(argument);

            using Process process = new Process { StartInfo = processInfo };
            process.Start();

            var resultTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();

            await Task.WhenAll(resultTask, errorTask);
            await process.WaitForExitAsync();

            if (process.ExitCode == 0)
            {
                string result = await resultTask;
                // With -t psql prints the single value followed by a line break and possibly
                // surrounded by spaces, e.g. " 8405539\n"; stripping line breaks and trimming
                // leaves "8405539", which parses to 8405539 bytes.
                result = result.Replace("\n", "").Replace("\r", "").Trim();
                // Output that is not a whole number gives (false, 0) even though psql succeeded,
                // so the size carries meaning only when the flag is true.
                if (long.TryParse(result, out long size))
                {
                    _logger.LogWithCallerDetails($"Pg_database_size for {dbName} returned {size} bytes.", LogEventLevel.Information);
                    return (true, size);
                }
                else
                {
                    _logger.LogWithCallerDetails($"Pg_database_size for {dbName} returned {result} bytes.", LogEventLevel.Information);
                    return (false, 0);
                }
            }
            else
            {
                var error = await errorTask;
                _logger.LogWithCallerDetails($"Error on pg_database_size for {dbName}: {error}", LogEventLevel.Error);
                return (false, 0);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails($"An exception occurred while pg_database_size for {dbName}: {ex.Message}", LogEventLevel.Error);
            return (false, 0);
        }
    }

    /// <summary>
    /// Checks whether every configured database has applied exactly the migrations the service expects:
    ///     the __EFMigrationsHistory table of each database is dumped to a file in the extraction path
    ///     and compared with the service's migration history
    /// </summary>
    /// <returns></returns>
    public async Task<ControlResponseWithCode> CheckIfAllDatabasesAreUpTodate(string extractionPath,
        IDictionary<string, IEnumerable<string>> serviceMigrationHistory)
    {
        //  extract __EFMigrationsHistory table from the existing databases if any
        //      <backup path>/db_history_{dbName}.txt
        int dbCount = 0;
        // Phase one: for each configured database in order, the old history file is deleted and a
        // fresh one extracted; the loop stops at the first failed extraction. Deleting first means
        // a stale file from an earlier run is not read back after a failed extraction.
        foreach (var dbName in _dbConfig.DataBaseNames)
        {
            string historyFilePath = Path.Combine(extractionPath, BRITELIX.Utilities.MigrationsHelper.EFMigrationsHistoryFileNameFromDbName(dbName));
            // File.Delete does nothing when the file is absent, but throws if extractionPath does
            // not exist, and that exception propagates to the caller.
            File.Delete(historyFilePath);
            bool isSuccessful = await ExtractEFMigrationsHistoryFromDb(historyFilePath, dbName);
            if (!isSuccessful)
                break;

            dbCount++;
        }

        if (dbCount != _dbConfig.DataBaseNames.Length)
        {
            // not all database were able to dump the __EFMigrationsHistory table
            _logger.LogWithCallerDetails($"{nameof(CheckIfAllDatabasesAreUpTodate)}: Error not all databases were {"able to dump the __EFMigrationsHistory table"}", LogEventLevel.Error);
            return new ControlResponseWithCode
            {
                status = "error",
                message = "Error: not all databases were able to dump the __EFMigrationsHistory table",
                data = new ControlResponseCode
                {
                    code = "db_not_all_databases_dumped_EFMigrationsHistory",
                    description = "not all databases were able to dump the __EFMigrationsHistory table"
                }
            };
        }

        // process all alltoghether
        IDictionary<string, (IEnumerable<string> serviceMigrations, IEnumerable<string> dbMigrations)> dataToCheck =
            new Dictionary<string, (IEnumerable<string> serviceMigrations, IEnumerable<string> dbMigrations)>();
        foreach (var dbName in _dbConfig.DataBaseNames)
        {
            // Phase two pairs the service's expected migrations with those read back from the
            // file. A database missing from serviceMigrationHistory, or one for which
            // ReadMigrationsFromFile returns null, is left out of dataToCheck, while the full name
            // list is still passed on below.
            IEnumerable<string>? serviceMigrations = (serviceMigrationHistory.ContainsKey(dbName) ? serviceMigrationHistory[dbName] : null);
            IEnumerable<string>? dbMigrations = BRITELIX.Utilities.MigrationsHelper.ReadMigrationsFromFile(extractionPath, dbName);
            if (dbMigrations != null && serviceMigrations != null)
            {
                dataToCheck.Add(dbName, (serviceMigrations, dbMigrations));
            }
        }

        var (isAllDatabasesUpToDate, migrationStatus) = BRITELIX.Utilities.MigrationsHelper.IsAllDatabasesMigrationPossible(dataToCheck, _dbConfig.DataBaseNames);

        // Success needs both the overall flag and an UpToDate status for every entry in
        // migrationStatus; any other status yields the not-up-to-date error. If migrationStatus is
        // empty, All returns true and the flag alone decides.
        if (!isAllDatabasesUpToDate || !migrationStatus.Values.All(x => x == BRITELIX.Utilities.MigrationsHelper.MigrationStatus.UpToDate))
        {
            return new ControlResponseWithCode
            {
                status = "error",
                message = "Error: not all databases are up-to-date",
                data = new ControlResponseCode
                {
                    code = "db_not_all_databases_up_to_date",
                    description = "not all databases are up-to-date"
                }
            };
        }

        return new ControlResponseWithCode
        {
            status = "success",
            message = "All databases are up-to-date",
            data = new ControlResponseCode
            {
                code = "db_all_databases_up_to_date",
                description = "All databases are up-to-date"
            }

        };
    }

}
