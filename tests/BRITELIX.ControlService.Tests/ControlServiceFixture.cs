using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace BRITELIX.ControlService.Tests;

// Lays out /bodhi with the stand-in bodhi-apps.sh (stubs/bodhi/setup.sh), creates two test databases, serves a fake of the
// API's and identity provider's /migration endpoints and starts the control service against them.
public sealed class ControlServiceFixture : IAsyncLifetime
{
    public const string ApiDb = "britelix_test_control";
    public const string IdpDb = "britelix_test_control-idp"; // "-idp" makes the service ask the identity provider for its migrations
    public static readonly Dictionary<string, string[]> Migrations = new()
    {
        [ApiDb] = ["20240731191124_Migration1.0", "20250401160201_Migration2.3"],
        [IdpDb] = ["20240801000000_IdentitySchema"],
    };

    private WebApplication _migrationService;
    private WebApplicationFactory<Program> Factory;
    public HttpClient Client { get; private set; }

    public async Task InitializeAsync()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "BRITELIX.slnx")))
        {
            root = Path.GetDirectoryName(root)!;
        }
        Run("bash", Path.Combine(root, "stubs", "bodhi", "setup.sh"));

        foreach (var (db, migrations) in Migrations)
        {
            foreach (var name in new[] { db, db + "_temp_new", db + "_temp_old" })
            {
                Psql("postgres", $"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)");
            }
            Psql("postgres", $"CREATE DATABASE \"{db}\"");
            Psql(db, "CREATE TABLE \"__EFMigrationsHistory\" (\"MigrationId\" varchar(150) PRIMARY KEY, \"ProductVersion\" varchar(32));" +
                "CREATE TABLE items (name text); INSERT INTO items VALUES ('before backup');" +
                string.Concat(migrations.Select(m => $"INSERT INTO \"__EFMigrationsHistory\" VALUES ('{m}', '10.0.0');")));
        }

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _migrationService = builder.Build();
        foreach (var (service, db) in new[] { ("api", ApiDb), ("idp", IdpDb) })
        {
            _migrationService.MapGet($"/{service}/migration/applied-migrations", () => Migrations[db]);
            _migrationService.MapGet($"/{service}/migration/code-migrations", () => Migrations[db]);
        }
        await _migrationService.StartAsync();

        Factory = CreateFactory();
        Client = Factory.CreateClient();
    }

    internal WebApplicationFactory<Program> CreateFactory() => new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
    {
        var migrationServiceUrl = _migrationService.Urls.First();
        builder.UseSetting("ConnectionDetails:DbNames", $"{ApiDb},{IdpDb}");
        builder.UseSetting("Endpoints:ApiBaseUrl", migrationServiceUrl + "/api");
        builder.UseSetting("Endpoints:IdentityProviderBaseUrl", migrationServiceUrl + "/idp");
        builder.UseSetting("PgProcesses", "no-such-process-britelix-test");
        // as Program sets for Kestrel: the backup zip is written synchronously into the response
        builder.ConfigureTestServices(services => services.Configure<TestServerOptions>(options => options.AllowSynchronousIO = true));
    });

    public async Task DisposeAsync()
    {
        Client.Dispose();
        await Factory.DisposeAsync();
        await _migrationService.DisposeAsync();
    }

    public static string Psql(string db, string sql) =>
        Run("psql", "-h", "localhost", "-U", "postgres", "-d", db, "-tA", "-v", "ON_ERROR_STOP=1", "-c", sql);

    private static string Run(string fileName, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo(fileName) { RedirectStandardOutput = true, RedirectStandardError = true };
        startInfo.Environment["PGPASSWORD"] = "postgres";
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }
        using var process = Process.Start(startInfo)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"{fileName} {string.Join(' ', arguments)}: {error.Result}");
        return output.Trim();
    }
}
