using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using BRITELIX.Entities.DBMigrationContext;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace BRITELIX.WebSocketServer.Tests;

/// <summary>
/// Two started WebSocketServers (auth not required on 5013, required on 5023) on the database britelix_test_ws made anew,
/// the instrument stand-in on 5016 and the identity provider on 5022, each a process started from its build output;
/// Services: the server's own registrations (Startup.ConfigureServices) on the same database, for the test data and the checks.
/// </summary>
public sealed class WebSocketServerFixture : IAsyncLifetime
{
    public const int Open = 5013, Secured = 5023, Instrument = 5016, Idp = 5022;
    private const string Db = "Host=localhost;Port=5432;Username=postgres;Password=postgres;Database=";
    private static readonly string Bin = AppContext.BaseDirectory;
    private static readonly string Root = Path.GetFullPath(Path.Combine(Bin, "../../../../.."));
    private static readonly string Configuration = new DirectoryInfo(Bin).Parent!.Name;
    private readonly List<Process> _processes = [];
    private Process _instrument;

    public ServiceProvider Services { get; private set; }

    public async Task InitializeAsync()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:DefaultConnection"] = Db + "britelix_test_ws", ["MigrateDatabase"] = "true",
        }).Build();
        var services = new ServiceCollection().AddSingleton<IConfiguration>(configuration);
        new Startup(configuration, WebApplication.CreateBuilder().Environment).ConfigureServices(services);
        Services = services.BuildServiceProvider();
        // the DbContext first, as in the program: its constructor sets Npgsql's timestamp behaviour before Npgsql is used
        using (var scope = Services.CreateScope())
            scope.ServiceProvider.GetRequiredService<ProtocolDBContext>().Database.EnsureDeleted();
        using (var connection = new NpgsqlConnection(Db + "postgres"))
        {
            connection.Open();
            new NpgsqlCommand("DROP DATABASE IF EXISTS britelix_test_ws_idp WITH (FORCE)", connection).ExecuteNonQuery();
        }
        Services.MigrateDatabase(configuration);

        await StartInstrument();
        Start(Output("BRITELIX.SimpleIdentityProviderHost", "BRITELIX.SimpleIdentityProviderHost"), Path.Combine(Root, "BRITELIX.SimpleIdentityProviderHost"),
            $"--Endpoints:Http:Port={Idp} --ConnectionStrings:DefaultConnection={Db}britelix_test_ws_idp --SimpleIdentityProvider:IdpSettings:Issuer=http://localhost:{Idp}/");
        Start(Path.Combine(Bin, "BRITELIX.WebSocketServer.dll"), Settings(Open, false), environment: "Development");
        Start(Path.Combine(Bin, "BRITELIX.WebSocketServer.dll"), Settings(Secured, true), environment: "Development");
        await Ready($"http://localhost:{Idp}/health");
        await Ready($"http://localhost:{Open}/health");
        await Ready($"http://localhost:{Secured}/health");
    }

    /// <summary>(Re)starts the instrument stand-in; the one before, if any, is killed: the device goes away.</summary>
    public async Task StartInstrument()
    {
        _instrument?.Kill(true);
        _instrument = Start(Output("stubs/pyrunner", "PyRunnerStandIn"), Bin, $"--port {Instrument}");
        await Ready($"http://localhost:{Instrument}/");
    }

    private static string Output(string folder, string assembly) => Path.Combine(Root, folder, "bin", Configuration, "net10.0", assembly + ".dll");

    /// <summary>The shipped appsettings.json with this fixture's port, database, instrument and identity provider, in a folder of its own.</summary>
    private static string Settings(int port, bool authRequired)
    {
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "BRITELIX.WebSocketServer", "appsettings.json")))!;
        settings["Endpoints"]!["Http"]!["Port"] = port.ToString();
        settings["ConnectionStrings"]!["DefaultConnection"] = Db + "britelix_test_ws";
        settings["InstrumentAddress"] = $"ws://localhost:{Instrument}/";
        settings["Auth"]!["Required"] = authRequired ? "true" : "false";
        settings["Auth"]!["Authority"] = $"http://localhost:{Idp}/";
        settings["Auth"]!["IdentityProviderUrl"] = $"http://localhost:{Idp}/auth";
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"britelix_test_ws_{port}")).FullName;
        File.WriteAllText(Path.Combine(folder, "appsettings.json"), settings.ToJsonString());
        File.Copy(Path.Combine(Root, "BRITELIX.WebSocketServer", "appsettings.Development.json"), Path.Combine(folder, "appsettings.Development.json"), true);
        return folder;
    }

    private Process Start(string dll, string workingDirectory, string arguments = "", string environment = "Production")
    {
        var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}") { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
        info.Environment["ASPNETCORE_ENVIRONMENT"] = environment;
        var process = Process.Start(info)!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        _processes.Add(process);
        return process;
    }

    private static async Task Ready(string url)
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        for (var tries = 0; ; tries++)
        {
            try
            {
                await http.GetAsync(url);
                return;
            }
            catch (Exception) when (tries < 120)
            {
                await Task.Delay(500);
            }
        }
    }

    public Task DisposeAsync()
    {
        foreach (var process in _processes.Where(p => !p.HasExited))
            process.Kill(true);
        Services.Dispose();
        return Task.CompletedTask;
    }
}

/// <summary>A browser's WebSocket to the server: the frames it receives, read in the background.</summary>
public sealed class Browser : IAsyncDisposable
{
    private readonly ClientWebSocket _socket = new();
    private readonly Channel<JsonElement> _frames = Channel.CreateUnbounded<JsonElement>();

    public static async Task<Browser> Open(int port)
    {
        var browser = new Browser();
        await browser._socket.ConnectAsync(new Uri($"ws://localhost:{port}/"), default);
        _ = browser.Receive();
        return browser;
    }

    /// <summary>Authorization, then Connect: from then on the server pushes the device's messages to it.</summary>
    public static async Task<Browser> Connected(int port = WebSocketServerFixture.Open, string token = "none")
    {
        var browser = await Open(port);
        await browser.Send("Authorization", $"[\"Bearer {token}\"]", "a-1");
        Assert.NotNull(await browser.Next(f => f.GetProperty("id").ToString() == "a-1"));
        await browser.Send("Connect", "[]", "c-1");
        Assert.NotNull(await browser.Next(f => f.TryGetProperty("result", out var r) && r.ToString() == "connected"));
        return browser;
    }

    public Task Send(string method, string parameters = "[]", string id = "1") =>
        _socket.SendAsync(Encoding.UTF8.GetBytes($"{{\"id\": {(id == null ? "null" : $"\"{id}\"")}, \"method\": \"{method}\", \"params\": {parameters}}}"),
            WebSocketMessageType.Text, true, default);

    /// <summary>The next frame that matches, or null when none came within the time or the server closed the socket.</summary>
    public async Task<JsonElement?> Next(Func<JsonElement, bool> match, int seconds = 10)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
        try
        {
            await foreach (var frame in _frames.Reader.ReadAllAsync(timeout.Token))
                if (match(frame))
                    return frame;
        }
        catch (OperationCanceledException)
        {
        }
        return null;
    }

    /// <summary>The device's state, asked with a message the server relays to it (get-instrument-status) and answered to every browser.</summary>
    public async Task<JsonElement> DeviceStatus(int seconds = 10)
    {
        var id = "s-" + Guid.NewGuid();
        await Send("get-instrument-status", "[]", id);
        var answer = await Next(f => f.GetProperty("id").ToString() == id, seconds);
        Assert.NotNull(answer);
        return answer.Value.GetProperty("result");
    }

    public bool Closed => _frames.Reader.Completion.IsCompleted;

    private async Task Receive()
    {
        var buffer = new byte[1 << 16];
        try
        {
            while (true)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await _socket.ReceiveAsync(buffer, default);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                if (result.MessageType == WebSocketMessageType.Close)
                    break;
                _frames.Writer.TryWrite(JsonDocument.Parse(message.ToArray()).RootElement.Clone());
            }
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            _frames.Writer.TryComplete();
        }
    }

    public ValueTask DisposeAsync()
    {
        _socket.Abort();
        _socket.Dispose();
        return ValueTask.CompletedTask;
    }
}
