using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using BRITELIX.ControlService.Model;
using BRITELIX.ErrorLogger;
using BRITELIX.Utilities;

using Serilog.Events;

using MigrationsUtility = BRITELIX.Utilities.MigrationsHelper;


namespace BRITELIX.ControlService.Helpers;

public class MigrationsHelper
{
    private static readonly LoggingProvider _logger = LoggingProvider.Instance;

    private readonly DatabasesConfig _dbConfig;
    private readonly DatabaseHelper _databaseHelper;

    public MigrationsHelper(DatabasesConfig dbConfig, DatabaseHelper databaseHelper)
    {
        _dbConfig = dbConfig;
        _databaseHelper = databaseHelper;
    }

    public async Task<(bool possible, IDictionary<string, MigrationsUtility.MigrationStatus> allDbMigrationStatus, ControlResponse controlResponse)> DumpDbHistoryAndCheckIfAllDatabasesMigrationIsPossible(string extractionPath, IDictionary<string, IEnumerable<string>> serviceMigrationHistory, string db_postfix = "")
    {
        var counter = 0;
        foreach (var DataBaseName in _dbConfig.DataBaseNames)
        {
            File.Delete(Path.Combine(extractionPath, MigrationsUtility.EFMigrationsHistoryFileNameFromDbName(DataBaseName)));

            var fullDbName = DataBaseName + db_postfix;
            var dumpResult = await _databaseHelper.ExtractEFMigrationsHistoryFromDb(Path.Combine(extractionPath, MigrationsUtility.EFMigrationsHistoryFileNameFromDbName(DataBaseName)), fullDbName);

            if (!dumpResult)
            {
                break;
            }

            counter++;
        }

        if (counter != _dbConfig.DataBaseNames.Length)
        {
            var allDbMigrationStatus = new Dictionary<string, MigrationsUtility.MigrationStatus>();
            foreach (var DataBaseName in _dbConfig.DataBaseNames)
            {
                allDbMigrationStatus.Add(DataBaseName, MigrationsUtility.MigrationStatus.UnknownError);
            }

            _logger.LogWithCallerDetails($"Error not all databases were able to dump the __EFMigrationsHistory table");

            return
            (
                possible : false,
                allDbMigrationStatus : allDbMigrationStatus,
                controlResponse : new ControlResponseWithCode{
                        status = "error",
                        message = $"Error: not all databases were able to dump the __EFMigrationsHistory table",
                        data = new ControlResponseCode {
                            code = "db_not_all_databases_dumped_EFMigrationsHistory",
                            description = $"not all databases were able to dump the __EFMigrationsHistory table"
                        }
                    }
            );
        }

        return CheckIfAllDatabasesMigrationIsPossible(extractionPath, serviceMigrationHistory);
    }

    private (bool possible, IDictionary<string, MigrationsUtility.MigrationStatus> allDbMigrationStatus, ControlResponse controlResponse) CheckIfAllDatabasesMigrationIsPossible(IDictionary<string, (IEnumerable<string> serviceMigrationHistory, IEnumerable<string> dbMigrationHistory)> dbMigrationsHistory)
    {
        (var possible, var allDbMigrationStatus) = MigrationsUtility.IsAllDatabasesMigrationPossible(dbMigrationsHistory, _dbConfig.DataBaseNames);

        return ReturnOnCheckIfAllDatabasesMigrationIsPossible(possible, allDbMigrationStatus);
    }

    public (bool possible, IDictionary<string, MigrationsUtility.MigrationStatus> allDbMigrationStatus, ControlResponse controlResponse) CheckIfAllDatabasesMigrationIsPossible(string extractionPath, IDictionary<string, IEnumerable<string>> serviceMigrationHistory)
    {
        IDictionary<string, (IEnumerable<string> serviceMigrationHistory, IEnumerable<string> dbMigrationHistory)> dbMigrationsHistory = new Dictionary<string, (IEnumerable<string> serviceMigrationHistory, IEnumerable<string> dbMigrationHistory)>();
        foreach (var DataBaseName in _dbConfig.DataBaseNames)
        {
            IEnumerable<string> serviceMigrationHistoryForDb = (serviceMigrationHistory.ContainsKey(DataBaseName)) ? serviceMigrationHistory[DataBaseName] : null!;
            IEnumerable<string> dbMigrationHistoryFromFile = MigrationsUtility.ReadMigrationsFromFile(extractionPath, DataBaseName);
            if (dbMigrationHistoryFromFile != null! && serviceMigrationHistoryForDb != null)
            {
                dbMigrationsHistory.Add(DataBaseName, (serviceMigrationHistoryForDb, dbMigrationHistoryFromFile));
            }
        }

        return CheckIfAllDatabasesMigrationIsPossible(dbMigrationsHistory);
    }

    public (bool possible, IDictionary<string, MigrationsUtility.MigrationStatus> allDbMigrationStatus, ControlResponse controlResponse) ReturnOnCheckIfAllDatabasesMigrationIsPossible(bool possible, IDictionary<string, MigrationsUtility.MigrationStatus> allDbMigrationStatus)
    {
        if (!possible)
        {
            _logger.LogWithCallerDetails($"Incompatible database versions found", LogEventLevel.Error);
            return
            (
                possible : false,
                allDbMigrationStatus : allDbMigrationStatus,
                controlResponse : new ControlResponseWithCode{
                        status = "error",
                        message = "incompatible database versions found",
                        data = new ControlResponseCode {
                            code = "db_incompatible_database_versions",
                            description = "incompatible database versions found"
                        }
                    }
            );
        }

        var upToDateCount = 0;
        var canBeUpdatedCount = 0;
        var AbleToDowngradeCount = 0;
        foreach (var (dbName, dbMigrationStatus) in allDbMigrationStatus)
        {
            _logger.LogWithCallerDetails($"{dbName} dbMigrationStatus={dbMigrationStatus}");

            if (dbMigrationStatus == MigrationsUtility.MigrationStatus.UpToDate)
            {
                upToDateCount++;
            }

            if (dbMigrationStatus == MigrationsUtility.MigrationStatus.UpMigrationPossible)
            {
                canBeUpdatedCount++;
            }

            if (dbMigrationStatus == MigrationsUtility.MigrationStatus.DownMigrationPossible)
            {
                AbleToDowngradeCount++;
            }
        }

        if (upToDateCount == allDbMigrationStatus.Count)
        {
            _logger.LogWithCallerDetails("All databases are up-to-date, no migration needed, yet if we apply the migration it will do nothing");
        }

        if (canBeUpdatedCount == allDbMigrationStatus.Count)
        {
            _logger.LogWithCallerDetails("All databases are compatible for Up migration");
        }

        if (AbleToDowngradeCount == allDbMigrationStatus.Count)
        {
            _logger.LogWithCallerDetails("All databases are compatible for Down migration");
        }

        if (AbleToDowngradeCount > 0)
        {
            // Downgrading is doing a dangerous remove from db operation
            _logger.LogWithCallerDetails("Down migration is not supported");
            return
            (
                possible : false,
                allDbMigrationStatus : allDbMigrationStatus,
                controlResponse : new ControlResponseWithCode{
                        status = "error",
                        message = "Down migration is not supportedd",
                        data = new ControlResponseCode {
                            code = "db_down_migration_not_supported",
                            description = "Down migration is not supported"
                        }
                    }
            );
        }

        _logger.LogWithCallerDetails("Success: it is possible to apply the migration");
        return
        (
            possible : possible,
            allDbMigrationStatus : allDbMigrationStatus,
            controlResponse : new ControlResponseWithCode{
                    status = "success",
                    message = "Success: it is possible to apply the migration",
                    data = new ControlResponseCode {
                        code = "db_migration_possible",
                        description = "migration is possible"
                    }
                }
        );
    }
}
