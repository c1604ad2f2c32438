using Microsoft.Extensions.Hosting;
using System;
using System.Net.Http;
using System.Text.Json;
using BRITELIX.ErrorLogger;
using static BRITELIX.ErrorLogger.LoggingProvider;

namespace BRITELIX.Utilities;

/// <summary>
/// Static helper class providing utility methods for handling EF migrations,
/// comparing migration histories, and performing migration operations.
/// </summary>
public static class MigrationsHelper
{
    private static ILoggingProvider _logger = LoggingProvider.Instance;
    //
    // SUMMARY:
    //     Defines the source of migration IDs to query.
    public enum MigrationIdType
    {
        // SUMMARY:
        //     Migrations defined in code.
        Code,
        // SUMMARY:
        //     Migrations pending on the database.
        Pending,
        // SUMMARY:
        //     Migrations applied on the database.
        Applied
    }

    //
    // SUMMARY:
    //     Defines the status of the comparison between the db and the service migrations.
    public enum MigrationStatus
    {
        // SUMMARY:
        //     Up to date.
        UpToDate,
        // SUMMARY:
        //     Up migration possible
        UpMigrationPossible,
        // SUMMARY:
        //     Down migration possible
        DownMigrationPossible,
        // SUMMARY:
        //     Incompatible
        Incompatible,
        // SUMMARY:
        //     The status could not be read
        UnknownError
    }

         // SUMMARY:
        //     Defines the operation type for migration operations.
        public enum MigrationType
        {
            /// <summary>
            /// Normal direction.
            /// </summary>
            Up,
            /// <summary>
            /// Rollback direction.
            /// </summary>
            Down
        }
    /// <summary>
    /// Gets the filename used to store the database's EF migrations history.
    /// </summary>
    public static readonly string EFMigrationsHistory = "__EFMigrationsHistory.txt";

    /// <summary>
    /// Builds the migration history file name for a given database.
    /// </summary>
    /// <param name="dbName">Name of the database.</param>
    /// <returns>Combined filename based on database name.</returns>
    public static string EFMigrationsHistoryFileNameFromDbName(string dbName)
    {
        return "db_" + dbName + EFMigrationsHistory;
    }

    /// <summary>
    /// Constructs an HTTP endpoint based on the specified migration identifier type.
    /// </summary>
    /// <param name="baseUrl">Base API URL (e.g., "https://localhost:7210").</param>
    /// <param name="migrationIdType">Migration identifier type enum.</param>
    /// <returns>Full URL string to the corresponding API endpoint.</returns>
    public static string UrlFromMigrationIdType(string baseUrl, MigrationIdType migrationIdType)
    {
        return migrationIdType switch
        {
            MigrationIdType.Code => baseUrl + "/migration/code-migrations",
            MigrationIdType.Pending => baseUrl + "/migration/pending-migrations",
            MigrationIdType.Applied => baseUrl + "/migration/applied-migrations",
            _ => throw new ArgumentOutOfRangeException(nameof(migrationIdType), migrationIdType, null)
        };
    }

    /// <summary>
    /// Determines the compatibility between the database migrations and service migrations.
    /// </summary>
    /// <param name="dbMigrationIds">Collection of migration IDs currently applied in the database.</param>
    /// <param name="serviceMigrationIds">Collection of migration IDs available from the service.</param>
    /// <returns>MigrationStatus indicating whether up, down, or no migration actions are possible.</returns>
    public static  MigrationStatus CheckDatabaseMigrationStatus(IEnumerable<string> dbMigrationIds, IEnumerable<string> serviceMigrationIds)
    {
        var dbSet = new HashSet<string>(dbMigrationIds);
        var serviceSet = new HashSet<string>(serviceMigrationIds);

        if ((dbSet.Count == 0 && serviceSet.Count == 0) || (dbSet.Except(serviceSet).Count() == 0 && serviceSet.Except(dbSet).Count() == 0))
        {
            // DB and Service hold the same migrations -> the db is up to date
            return MigrationStatus.UpToDate;
        }
        else if (dbSet.IsSubsetOf(serviceSet))
        {
            // DB time-aware set is a subset of Service migrations -> migration possible
            return MigrationStatus.UpMigrationPossible;
        }
        else if (dbSet.IsSupersetOf(serviceSet))
        {
            // DB time-aware set is a superset of Service migrations -> down-migration possible
            return MigrationStatus.DownMigrationPossible;
        }
        else
        {
            // Neither set contains the other -> migration is impossible
            return MigrationStatus.Incompatible;
        }
    }

    /// <summary>
    /// Saves a collection of applied migrations to a file on disk.
    /// </summary>
    /// <param name="migrations">Collection of migration IDs.</param>
    /// <param name="folderPath">Directory path where the file is saved.</param>
    /// <param name="dbName">Database name (used to generate the filename).</param>
    /// <returns>Tuple: success status and full file path.</returns>
    public static (bool, string) SaveMigrationsToFile(IEnumerable<string> migrations, string folderPath, string dbName)
    {
        string file = Path.Combine(folderPath, EFMigrationsHistoryFileNameFromDbName(dbName));
        try
        {
            File.WriteAllLines(file, migrations.Where(m => !string.IsNullOrWhiteSpace(m)).Select(m => m.Trim()));
            return (true, file);
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails(
            "An error occurred while saving " + file + " file : " + ex.Message,
            Serilog.Events.LogEventLevel.Error);
            return (false, file);
        }
    }

    /// <summary>
    /// Reads a collection of migration IDs from a file.
    /// </summary>
    /// <param name="extractionPath">Directory path containing the file.</param>
    /// <param name="dbName">Database name used to generate the filename.</param>
    /// <returns>Collection of migration IDs or null if file does not exist.</returns>
    public static IEnumerable<string>? ReadMigrationsFromFile(string extractionPath, string dbName)
    {
        string file = Path.Combine(extractionPath, EFMigrationsHistoryFileNameFromDbName(dbName));

        try
        {
            if (File.Exists(file))
            {
                return File.ReadAllLines(file)
                           .Where(m => !string.IsNullOrWhiteSpace(m))
                           .Select(m => m.Trim());
            }
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails(
            "An error occurred while reading " + file + " file : " + ex.Message,
            Serilog.Events.LogEventLevel.Error);
        }
        return null;
    }

    /// <summary>
    /// Retrieves migration IDs from an external service endpoint.
    /// </summary>
    /// <param name="serviceBaseUrl">Base URL of the migration service.</param>
    /// <param name="migrationIdType">Migration type to fetch (Code, Pending, or Applied).</param>
    /// <returns>Collection of migration IDs or null if an error occurs.</returns>
    public static async Task<IEnumerable<string>?> GetMigrationsFromService(string? serviceBaseUrl, MigrationIdType migrationIdType)
    {
        try
        {
            HttpClient client = new();
            HttpRequestMessage request = new(HttpMethod.Get, MigrationsHelper.UrlFromMigrationIdType(serviceBaseUrl!, migrationIdType));

            var response = await client.SendAsync(request);
            var migrations = JsonSerializer.Deserialize<string[]>(await response.Content.ReadAsStringAsync() ?? "[]");
            return migrations;
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails($" {migrationIdType}: try-catch error: {ex.Message}",
                Serilog.Events.LogEventLevel.Error);
            return null;
        }
    }

    /// <summary>
    /// Validates whether all database migrations are compatible with service migrations.
    /// </summary>
    /// <param name="dbMigrations">Dictionary of database migrations per database name.</param>
    /// <param name="dataBaseNames">Names of the databases to check.</param>
    /// <returns>Tuple indicating overall compatibility and per-database migration status.</returns>
    public static (bool, IDictionary<string, MigrationStatus>) IsAllDatabasesMigrationPossible(IDictionary<string, (IEnumerable<string> Code, IEnumerable<string> Applied)> dbMigrations, IEnumerable<string> dataBaseNames)
    {
        bool ret = true;
        IDictionary<string, MigrationStatus> states = new Dictionary<string, MigrationStatus>();
        if (dataBaseNames != null && dataBaseNames.Count() > 0)
        {
            foreach (string Db in dataBaseNames)
            {
                if (dbMigrations.TryGetValue(Db, out var record))
                {
                    var migrationsCode = record.Code;
                    var migrationsApplied = record.Applied;

                    if (migrationsApplied != null && migrationsCode != null)
                    {
                        var status = CheckDatabaseMigrationStatus(migrationsApplied, migrationsCode);
                        states.Add(Db, status);
                        if (status == MigrationStatus.Incompatible)
                        {
                            ret = false;
                        }
                    }
                }
            }
        }

        return (ret, states);
    }
}
