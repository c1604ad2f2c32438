using System.Buffers.Text;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.EnumTypes;
using Microsoft.Extensions.DependencyInjection;
using static BRITELIX.WebSocketServer.Tests.WebSocketServerFixture;

namespace BRITELIX.WebSocketServer.Tests;

/// <summary>Each job from a browser's WebSocket to the started server, with the instrument stand-in behind it.</summary>
public class WebSocketServerTests(WebSocketServerFixture fixture) : IClassFixture<WebSocketServerFixture>
{
    private static Func<JsonElement, bool> Id(string id) => f => f.GetProperty("id").ToString() == id;

    private static Func<JsonElement, bool> Method(string method) => f => f.TryGetProperty("method", out var m) && m.GetString() == method;

    private const string Order = "{\"firstPriority\": 1, \"lastPriority\": 2, \"leftPriority\": 3, \"rightPriority\": 4}";

    [Fact]
    public async Task Health_answers_healthy()
    {
        using var http = new HttpClient();
        Assert.Equal("healthy", await http.GetStringAsync($"http://localhost:{Open}/health"));
    }

    [Fact]
    public async Task Authorization_is_anonymous_when_not_required_and_takes_a_token_of_the_identity_provider_when_required()
    {
        await using var anonymous = await Browser.Connected(Open, "not-a-token");
        var token = await AccessToken();
        await using var withToken = await Browser.Connected(Secured, token);

        await using var withBadToken = await Browser.Open(Secured);
        await withBadToken.Send("Authorization", "[\"Bearer not-a-token\"]");
        Assert.Null(await withBadToken.Next(_ => true));
        Assert.True(withBadToken.Closed);

        // a token cut short is refused, and neither it nor what it says about the user reaches the log
        await using var withCutToken = await Browser.Open(Secured);
        await withCutToken.Send("Authorization", $"[\"Bearer {token[..^5]}\"]");
        Assert.Null(await withCutToken.Next(_ => true));
        using var log = new FileStream(Path.Combine(Path.GetTempPath(), $"britelix_test_ws_{Secured}", "logs", "websocket.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        var written = await new StreamReader(log).ReadToEndAsync();
        Assert.Contains("IDX10511", written);
        Assert.DoesNotContain(token.Split('.')[1], written);
    }

    [Theory]
    [InlineData("Connect")]
    [InlineData("UnloadPlate")]
    public async Task A_message_before_authorization_closes_the_socket_when_auth_is_required(string method)
    {
        await using var browser = await Browser.Open(Secured);
        await browser.Send(method);
        Assert.Null(await browser.Next(_ => true));
        Assert.True(browser.Closed);
    }

    [Fact]
    public async Task Connect_answers_connects_the_device_and_broadcasts_the_temperature()
    {
        await using var other = await Browser.Connected();
        await using var browser = await Browser.Open(Open);
        await browser.Send("Authorization", "[\"Bearer none\"]");
        await browser.Send("Connect", "[]", "connect-7");

        Assert.NotNull(await browser.Next(f => Id("connect-7")(f) && f.TryGetProperty("result", out var r) && r.ToString() == "connected"));
        var temperature = await other.Next(f => Id("connect-7")(f) && Method("temperature_setting")(f));
        Assert.True(temperature.Value.GetProperty("params").TryGetProperty("targetTemperature", out _));
        // relayed to the device, whose answer reaches the browsers
        Assert.Equal("DeviceStatusIdle", (await browser.Next(f => Id("connect-7")(f) && f.TryGetProperty("result", out var r) && r.ValueKind == JsonValueKind.Object))
            .Value.GetProperty("result").GetProperty("status").GetString());
    }

    [Fact]
    public async Task SetTemperatureControl_reaches_the_device_and_is_broadcast_and_cached()
    {
        await using var browser = await Browser.Connected();
        await using var other = await Browser.Connected();
        await browser.Send("SetTemperatureControl", "[2, 31.5, 0.5, true]", "t-1");

        var broadcast = (await other.Next(f => Id("t-1")(f) && Method("temperature_setting")(f))).Value.GetProperty("params");
        Assert.Equal((2, 31.5, 0.5, true), (broadcast.GetProperty("chamberSetting").GetInt32(), broadcast.GetProperty("targetTemperature").GetDouble(),
            broadcast.GetProperty("diffTemperature").GetDouble(), broadcast.GetProperty("setOffAfterProtocol").GetBoolean()));
        Assert.Equal(31.5, (await browser.DeviceStatus()).GetProperty("temperature").GetProperty("target_temperature").GetDouble());

        await using var later = await Browser.Open(Open);
        await later.Send("Authorization", "[\"Bearer none\"]");
        await later.Send("Connect", "[]", "c-2");
        Assert.Equal(31.5, (await later.Next(f => Id("c-2")(f) && Method("temperature_setting")(f))).Value.GetProperty("params").GetProperty("targetTemperature").GetDouble());
    }

    [Fact]
    public async Task LoadPlate_loads_the_plate_with_its_dimensions()
    {
        await using var browser = await Browser.Connected();
        await browser.Send("LoadPlate", $"[{Order}, {{\"wellsX\": 12, \"wellsY\": 8}}]", Guid.NewGuid().ToString());

        await Until(async () => (await browser.DeviceStatus()).GetProperty("plate_loaded").GetBoolean());
        Assert.Equal(12, (await browser.DeviceStatus()).GetProperty("wells_x").GetInt32());
    }

    [Fact]
    public async Task LoadPlate_with_only_the_barcode_order_loads_the_plate()
    {
        await using var browser = await Browser.Connected();
        await browser.Send("UnloadPlate", "[]", null);
        await Until(async () => !(await browser.DeviceStatus()).GetProperty("plate_loaded").GetBoolean());

        await browser.Send("LoadPlate", $"[{Order}]", null);
        await Until(async () => (await browser.DeviceStatus()).GetProperty("plate_loaded").GetBoolean());
    }

    [Fact]
    public async Task An_error_is_written_to_the_log_file_of_its_settings()
    {
        var log = Path.Combine(Path.GetTempPath(), $"britelix_test_ws_{Open}", "logs", "websocket.log");
        var written = File.Exists(log) ? new FileInfo(log).Length : 0;
        await using var browser = await Browser.Connected();
        await browser.Send("LoadPlate", $"[{Order}, {{\"wellsX\": 12, \"wellsY\": 8}}]", "not-a-guid");
        Assert.Null(await browser.Next(_ => false));
        Assert.True(browser.Closed);

        using var file = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        file.Seek(written, SeekOrigin.Begin);
        Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \[Error\] - BRITELIX.WEBSOCKETSERVER - .*WSMessageProcessor.cs: Execute\(\).* could not be converted to System.Nullable`1\[System.Guid\]",
            await new StreamReader(file).ReadToEndAsync());
    }

    [Fact]
    public async Task UnloadPlate_unloads_the_plate()
    {
        await using var browser = await Browser.Connected();
        await browser.Send("LoadPlate", $"[{Order}, {{\"wellsX\": 3, \"wellsY\": 2}}]", null);
        await Until(async () => (await browser.DeviceStatus()).GetProperty("plate_loaded").GetBoolean());

        await browser.Send("UnloadPlate", "[]", null);
        await Until(async () => !(await browser.DeviceStatus()).GetProperty("plate_loaded").GetBoolean());
    }

    [Fact]
    public async Task EnableButton_switches_the_named_button()
    {
        await using var browser = await Browser.Connected();
        await browser.Send("EnableButton", "[\"load_eject\", true]");
        await Until(async () => (await browser.DeviceStatus()).GetProperty("buttons").GetProperty("load_eject").GetBoolean());
        await browser.Send("EnableButton", "[\"LOAD_EJECT\", false]");
        await Until(async () => !(await browser.DeviceStatus()).GetProperty("buttons").GetProperty("load_eject").GetBoolean());
    }

    [Fact]
    public async Task Other_messages_are_relayed_to_the_device_and_its_messages_reach_every_connected_browser()
    {
        await using var browser = await Browser.Connected();
        await using var other = await Browser.Connected();
        await using var notConnected = await Browser.Open(Open);
        await browser.Send("get-instrument-status", "[]", "r-1");

        Assert.NotNull(await browser.Next(Id("r-1")));
        Assert.NotNull(await other.Next(Id("r-1")));
        Assert.Null(await notConnected.Next(_ => true, 1));
    }

    [Fact]
    public async Task A_run_stores_its_well_measurements_and_the_screen_start_and_end()
    {
        var context = fixture.Services.CreateScope().ServiceProvider.GetRequiredService<ProtocolDBContext>();
        var protocol = new Protocol
        {
            Id = Guid.NewGuid(), Version = Guid.NewGuid(), Name = "Run", Description = "", PlateFormat = 96, IsCurrent = true, LastModifiedAt = DateTime.Now,
            Operations = [new Operation { Name = "Fluorescence", Type = OperationType.FI, Ordinal = 0 }],
        };
        context.AddRange(new User { Sub = "user-" + protocol.Id, Name = "Ann" }, protocol);
        await context.SaveChangesAsync();
        var screen = new Screen { Name = "run", Comments = "", StartTimes = [], ScreenState = ScreenState.NOT_FINISHED, ProtocolId = protocol.Id, ProtocolVersion = protocol.Version, CreatedBy = "user-" + protocol.Id };
        context.Add(screen);
        await context.SaveChangesAsync();

        await using var browser = await Browser.Connected();
        await browser.Send("StartScreen", $"[{{\"screenId\": {screen.Id}, \"operationIds\": [{protocol.Operations[0].Id}], \"wellsX\": 3, \"wellsY\": 2}}]", "run-1");
        Assert.NotNull(await browser.Next(Method("ScreenEndedMessage"), 30));

        // as the API's GET web/screens/{id}?includeResults reads it
        var bridge = fixture.Services.CreateScope().ServiceProvider.GetRequiredService<IScreenWebBridge>();
        await Until(async () => (await bridge.FetchScreen(screen.Id, true, default)).Value.EndedAt != null);
        var stored = (await bridge.FetchScreen(screen.Id, true, default)).Value;
        Assert.Equal(ScreenState.FINISHED, stored.ScreenState);
        Assert.NotNull(stored.StartedAt);
        Assert.Equal(["1,1:100", "2,1:200", "3,1:300", "1,2:400", "2,2:500", "3,2:600"],
            stored.WellMeasurements.OrderBy(w => w.WellY).ThenBy(w => w.WellX).Select(w => $"{w.WellX},{w.WellY}:{w.Result}"));
    }

    [Fact]
    public async Task Reconnects_to_the_device_after_it_went_away()
    {
        await using var browser = await Browser.Connected();
        await browser.Send("EnableButton", "[\"start\", true]");
        await Until(async () => (await browser.DeviceStatus()).GetProperty("buttons").GetProperty("start").GetBoolean());

        await fixture.StartInstrument();

        // a new device, whose state starts afresh: it answers once the server has connected to it again
        await Until(async () =>
        {
            var id = "s-" + Guid.NewGuid();
            await browser.Send("get-instrument-status", "[]", id);
            return await browser.Next(Id(id), 2) is { } answer && !answer.GetProperty("result").GetProperty("buttons").GetProperty("start").GetBoolean();
        }, 60);
    }

    private static async Task Until(Func<Task<bool>> condition, int seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!await condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            await Task.Delay(200);
        }
    }

    /// <summary>An access token of the identity provider: sign in as the administrator with the authorization code flow and PKCE.</summary>
    private static async Task<string> AccessToken()
    {
        const string callback = "http://localhost:4200/callback";
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new() }) { BaseAddress = new Uri($"http://localhost:{Idp}") };
        var verifier = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        var authorize = $"/auth/authorize?client_id=britelix-ui&response_type=code&state=s1&code_challenge_method=S256&redirect_uri={Uri.EscapeDataString(callback)}"
            + $"&scope={Uri.EscapeDataString("openid profile roles offline_access britelix-api")}&code_challenge={Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))}";
        var login = await http.GetStringAsync((await http.GetAsync(authorize)).Headers.Location);
        var uid = Regex.Match(login, "/interaction/([^/]+)/login\"").Groups[1].Value;
        await http.PostAsync($"/auth/interaction/{uid}/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "administrator", ["password"] = "admin" }));
        var code = Regex.Match((await http.GetAsync(authorize)).Headers.Location!.OriginalString, "[?&]code=([^&]+)").Groups[1].Value;
        var token = await http.PostAsync("/auth/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code", ["client_id"] = "britelix-ui", ["code"] = Uri.UnescapeDataString(code), ["redirect_uri"] = callback, ["code_verifier"] = verifier,
        }));
        return (await token.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("access_token").GetString();
    }
}
