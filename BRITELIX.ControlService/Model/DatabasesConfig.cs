/*
 * Collects database connection settings and PostgreSQL tool paths from configuration into one
 * object, which is registered as a singleton.
 */
namespace BRITELIX.ControlService.Model;
public class DatabasesConfig
{

    public string DbUser { get; set; } = string.Empty;
    public string DbPassword { get; set; } = string.Empty;
    public string Host { get; set; } = string.Empty;

    public string Port { get; set; } = string.Empty;

    public string PgDumpPath { get; set; } = string.Empty;

    public string PgRestorePath { get; set; } = string.Empty;

    public string PgPsSQLPath { get; set; } = string.Empty;


    public string[] DataBaseNames { get; set; } = Array.Empty<string>();

    public string[] Processes { get; set; } = Array.Empty<string>();



    /// <summary>
    /// A null configuration yields empty strings and empty lists. Each tool path tries its config
    /// key, then an environment variable, then the bare tool name. Lists are split on commas
    /// without trimming, so "a, b" gives "a" and " b", and an empty value gives one empty name.
    /// </summary>
    public static DatabasesConfig FromConfiguration(IConfiguration configuration)
    {
        return new DatabasesConfig()
        {
            DataBaseNames = configuration?["ConnectionDetails:DbNames"]?.Split(",") ?? Array.Empty<string>(),
            DbUser = configuration?["ConnectionDetails:DbUser"] ?? string.Empty,
            DbPassword = configuration?["ConnectionDetails:DbPassword"] ?? string.Empty,
            Host = configuration?["ConnectionDetails:Host"] ?? string.Empty,
            Port = configuration?["ConnectionDetails:Port"] ?? string.Empty,
            PgDumpPath = configuration?["PgDumpPath"] ?? Environment.GetEnvironmentVariable("pg_dump") ?? "pg_dump",
            PgRestorePath = configuration?["PgRestorePath"] ?? Environment.GetEnvironmentVariable("pg_restore") ?? "pg_restore",
            PgPsSQLPath = configuration?["PgPsSQLPath"] ?? Environment.GetEnvironmentVariable("psql") ?? "psql",
            Processes = configuration?["PgProcesses"]?.Split(",") ?? Array.Empty<string>()
        };

    }


}
