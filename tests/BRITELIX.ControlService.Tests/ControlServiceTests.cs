using System.IO.Compression;
using System.Net;
using System.Text.Json;
using static BRITELIX.ControlService.Tests.ControlServiceFixture;

namespace BRITELIX.ControlService.Tests;

public class ControlServiceTests(ControlServiceFixture fixture) : IClassFixture<ControlServiceFixture>
{
    private readonly HttpClient _client = fixture.Client;

    [Fact]
    public async Task Health_mounts_and_disk_checks_answer()
    {
        Assert.Equal("healthy", await _client.GetStringAsync("/health"));
        Assert.Equal("service_running", Code(await Get("/control/health")));
        var mount = (await Get("/control/mounts")).GetProperty("data")[0];
        Assert.Equal("/", mount.GetProperty("mountedOn").GetString());
        Assert.True(mount.GetProperty("availableSizeInBytes").GetInt64() > 0);

        // the backup check measured the test databases with psql
        Assert.Equal("Minimun free disk space check constraint was passed.", (await Get("/control/backup_and_restore/check_min_disk_free_space_for_backup")).GetProperty("message").GetString());
        Assert.Equal("db_not_enough_disk_space_for_backup_unzip", Code(await Get("/control/backup_and_restore/check_min_disk_free_space_for_restore?zip_file_in_bytes=1000000000000000")));
        Assert.Equal("success", Status(await Get("/control/software_updates/check_min_disk_free_space_for_update?zip_file_in_bytes=1000")));
        Assert.Equal("not_enough_disk_space_for_install_unzip", Code(await Get("/control/software_updates/check_min_disk_free_space_for_update?zip_file_in_bytes=1000000000000000")));
    }

    [Fact]
    public async Task Services_stop_and_start_and_database_ops_run_the_appliance_script()
    {
        Assert.Contains("stop service britelix-api", (await Post("/control/stop_services")).GetProperty("data").GetString());
        Assert.Contains("start service britelix-control", (await Post("/control/start_services")).GetProperty("data").GetString());
        Assert.Contains("database operations seed", (await Post("/control/execute_database_ops/seed")).GetProperty("data").GetString());

        var failed = await Post("/control/execute_database_ops/vacuum");
        Assert.Equal("error", Status(failed));
        Assert.Equal("bodhi-apps.sh: unknown database operation vacuum", failed.GetProperty("message").GetString());
        Assert.Empty(Directory.GetFiles("/bodhi/run/current/sessions/locks", "*-services.json"));
    }

    [Fact]
    public async Task Reinitialize_runs_on_its_own_and_its_session_is_followed_read_aborted_and_deleted()
    {
        var sessionId = (await Post("/control/reinitialize_instrument?clientDateTime=2025-01-02T03:04:05Z")).GetProperty("sessionId").GetString();
        Assert.Equal("duplicate", Code(await Post("/control/reinitialize_instrument")));

        var run = (await Get($"/control/session/{sessionId}/status?waitForCompletionMs=20000")).GetProperty("data");
        Assert.False(run.GetProperty("isRunning").GetBoolean());
        Assert.Equal(0, run.GetProperty("exitCode").GetInt32());
        Assert.Contains("client datetime 2025-01-02T03:04:05Z", run.GetProperty("stdout").GetString());
        Assert.Contains($"--session-id {sessionId} ", await _client.GetStringAsync($"/control/session/{sessionId}/file/cmd.txt"));
        Assert.Equal(HttpStatusCode.OK, (await _client.DeleteAsync($"/control/session/{sessionId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"/control/session/{sessionId}/status")).StatusCode);

        // the finished run left a stale lock: the next run starts, and is aborted
        var second = (await Post("/control/reinitialize_instrument")).GetProperty("sessionId").GetString();
        Assert.Equal("success", Status(await Post($"/control/session/{second}/abort")));
        var aborted = (await Get($"/control/session/{second}/status?waitForCompletionMs=5000")).GetProperty("data");
        Assert.False(aborted.GetProperty("isRunning").GetBoolean());
        Assert.NotEqual(0, aborted.GetProperty("exitCode").GetInt32());
    }

    [Fact]
    public async Task Service_report_is_created_listed_downloaded_and_deleted()
    {
        var name = (await Post("/control/servicereport?clientDateTime=2025-01-02T03:04:05Z")).GetProperty("data").GetProperty("serviceReportName").GetString();
        Assert.Contains(name, (await Get("/control/servicereport")).GetProperty("data").EnumerateArray().Select(e => e.GetString()));
        using (var zip = new ZipArchive(new MemoryStream(await _client.GetByteArrayAsync($"/control/servicereport/{name}"))))
        {
            Assert.Contains(zip.Entries, entry => entry.Name == "version");
        }
        Assert.Equal("file_deleted", Code(await Json(await _client.DeleteAsync($"/control/servicereport/{name}"))));
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"/control/servicereport/{name}")).StatusCode);
    }

    [Fact]
    public async Task Software_update_installs_the_uploaded_zip_and_refuses_a_file_that_is_no_zip()
    {
        Assert.Equal("SUC_invalid_file_format", Code(await Upload("/control/software_updates/bodhi_apps", "update.txt", "no zip"u8.ToArray())));

        var files = new[] { "auth/BRITELIX.SimpleIdentityProviderHost", "api/BRITELIX.API", "ws/BRITELIX.WebSocketServer", "ui/BRITELIX.WebUiServer", "control/BRITELIX.ControlService" }
            .Select(f => "apps/bodhi-dotnet/" + f).Concat(["apps/bodhi-ui/index.html", "apps/swp-PyReader/VirtualEnv/bin/python"])
            .ToDictionary(f => f, f => "")
            .Concat(Migrations.ToDictionary(m => $"apps/migrations/db_{m.Key}__EFMigrationsHistory.txt", m => string.Join("\n", m.Value)))
            .Append(new("apps/version", "2.0.0-test"));
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (path, content) in files)
            {
                using var writer = new StreamWriter(archive.CreateEntry(path).Open());
                writer.Write(content);
            }
        }

        var sessionId = (await Upload("/control/software_updates/bodhi_apps", "britelix-apps-2.0.0.zip", zip.ToArray())).GetProperty("sessionId").GetString();
        var run = (await Get($"/control/session/{sessionId}/status?waitForCompletionMs=20000")).GetProperty("data");
        Assert.Equal(0, run.GetProperty("exitCode").GetInt32());
        Assert.Contains("database operations seed ", run.GetProperty("stdout").GetString()); // the databases hold the package's migrations

        var info = (await Get("/control/software_updates/bodhi_apps")).GetProperty("info");
        Assert.Equal("2.0.0-test", info.GetProperty("installVersion").GetString());
        Assert.Equal("britelix-apps-2.0.0.zip", info.GetProperty("installFilename").GetString());
        Assert.True(File.Exists("/bodhi/installs/current/apps/bodhi-ui/index.html"));
    }

    [Fact]
    public async Task Restore_of_the_backup_zip_brings_back_the_databases_as_they_were()
    {
        var backup = await _client.GetByteArrayAsync("/control/backup_and_restore/db");
        using (var zip = new ZipArchive(new MemoryStream(backup)))
        {
            Assert.Equal(Migrations.Keys.SelectMany(db => new[] { $"db_{db}.custom", $"db_{db}__EFMigrationsHistory.txt" }).Order(), zip.Entries.Select(e => e.FullName).Order());
            using var history = new StreamReader(zip.GetEntry($"db_{IdpDb}__EFMigrationsHistory.txt")!.Open());
            Assert.Equal(Migrations[IdpDb], history.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }
        foreach (var db in Migrations.Keys)
        {
            Psql(db, "INSERT INTO items VALUES ('after backup')");
        }

        Assert.Equal("db_all_databases_restored", Code(await Upload("/control/backup_and_restore/db", "backup.zip", backup)));
        foreach (var db in Migrations.Keys)
        {
            Assert.Equal("before backup", Psql(db, "SELECT string_agg(name, ',') FROM items"));
        }
        Assert.Equal("0", Psql("postgres", "SELECT count(*) FROM pg_database WHERE datname LIKE 'britelix_test_control%temp%'"));
    }

    [Fact]
    public async Task Stale_locks_are_removed_when_the_service_starts()
    {
        var tempDir = Directory.CreateDirectory("/tmp/bodhi/control/stale-lock-test").FullName;
        var lockFile = "/bodhi/run/current/sessions/locks/execute-database-ops.json";
        File.WriteAllText(lockFile, JsonSerializer.Serialize(new { sessionId = "stale", processId = int.MaxValue, tempDirs = new[] { tempDir } }));

        await using var factory = fixture.CreateFactory();
        factory.CreateClient();

        Assert.False(File.Exists(lockFile));
        Assert.False(Directory.Exists(tempDir));
    }

    private async Task<JsonElement> Get(string url) => await Json(await _client.GetAsync(url));

    private async Task<JsonElement> Post(string url) => await Json(await _client.PostAsync(url, null));

    private async Task<JsonElement> Upload(string url, string fileName, byte[] content)
    {
        using var form = new MultipartFormDataContent { { new ByteArrayContent(content), "file", fileName } };
        return await Json(await _client.PostAsync(url, form));
    }

    private static async Task<JsonElement> Json(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    private static string Status(JsonElement response) => response.GetProperty("status").GetString();

    private static string Code(JsonElement response) => response.GetProperty("data").GetProperty("code").GetString();
}
