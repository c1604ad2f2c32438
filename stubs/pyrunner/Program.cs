// Stands in for the instrument's Python runner ("PyRunner") device service that BRITELIX.WebSocketServer
// connects to at InstrumentAddress (009 PyRunnerDeviceControlDispatcher, RpcHandler, WebSocketMessageHandler, WellResults).
// A plain WebSocket server on localhost: it takes the requests the C# client sends ({"id": "<n>", "method": ..., "params": [...]}),
// ignores the heartbeat and the C# acks, keeps a small device state, and on StartScreen sends the ScreenStartedMessage,
// one operation_result frame per well and the ScreenEndedMessage in the shape WellResults reads.
// Start: dotnet run --project stubs/pyrunner -- --port 5006 [--delay-ms 20]
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
int port = builder.Configuration.GetValue("port", 5006);
int delayMs = builder.Configuration.GetValue("delay-ms", 20);
builder.WebHost.UseUrls($"http://localhost:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);

var app = builder.Build();
var device = new Device(delayMs);
app.UseWebSockets();
// The C# client takes path and port from InstrumentAddress as they are; any path is accepted here.
app.Run(async context =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        await context.Response.WriteAsync("PyRunner stand-in: WebSocket connections only\n");
        return;
    }
    using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
    await device.Serve(socket, context.Request.Path);
});
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"PyRunner stand-in listening on ws://localhost:{port}/"));
await app.RunAsync();

/// <summary>One WebSocket connection of the C# client; sends are serialised (replies and run frames share the socket).</summary>
sealed class Connection(WebSocket socket)
{
    readonly SemaphoreSlim _sendLock = new(1);
    public WebSocket Socket => socket;

    public async Task Send(string text, CancellationToken token = default)
    {
        await _sendLock.WaitAsync(token);
        try
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, token);
            Console.WriteLine($"-> {text}");
        }
        finally
        {
            _sendLock.Release();
        }
    }
}

/// <summary>The instrument: one state shared by all connections, one run at a time.</summary>
sealed class Device(int delayMs)
{
    // PyRunnerEnumTypes.DeviceButton EnumMember values, in ordinal order (EnableButton sends the ordinal).
    static readonly string[] ButtonNames = ["on", "start", "load_eject"];
    const string Heartbeat = "C28FE9E1-E49C-4CCF-98A6-169BEBD8D3C5";

    readonly object _gate = new();
    readonly bool[] _buttons = new bool[ButtonNames.Length];
    string _status = "DeviceStatusIdle"; // PyRunnerEnumTypes.DeviceStatusType values
    bool _plateLoaded;
    int _wellsX = 3, _wellsY = 2;        // plate size used when StartScreen and LoadPlate name none
    JsonObject? _temperature;
    int? _runningScreen;
    CancellationTokenSource? _run;
    int _frameId;                        // ids of the frames the device sends itself (numeric, as WellResults stores only those)

    public async Task Serve(WebSocket socket, string path)
    {
        Console.WriteLine($"client connected on {path}");
        var connection = new Connection(socket);
        using var closed = new CancellationTokenSource();
        var buffer = new byte[4096];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Closed as requested.", CancellationToken.None);
                    break;
                }
                string text = Encoding.UTF8.GetString(message.ToArray());
                Console.WriteLine(text == Heartbeat ? "<- heartbeat" : $"<- {text}");
                string? reply = Handle(text, connection, closed.Token);
                if (reply != null)
                    await connection.Send(reply);
            }
        }
        catch (WebSocketException ex)
        {
            Console.WriteLine($"connection lost: {ex.Message}");
        }
        finally
        {
            closed.Cancel(); // a run started on this connection stops with it
            Console.WriteLine("client disconnected");
        }
    }

    /// <summary>Answers one frame; null when nothing is to be sent back.</summary>
    string? Handle(string text, Connection connection, CancellationToken closed)
    {
        JsonObject? request;
        try
        {
            request = JsonNode.Parse(text) as JsonObject;
        }
        catch (JsonException)
        {
            return null; // heartbeat GUID, raw "connect" after failed saves: no answer expected
        }
        // Frames without a method are the C# acks {"id": "<id>", "result": ""} of what the device sent: nothing to answer.
        if (request?["method"] is not JsonValue methodNode || !methodNode.TryGetValue(out string? method))
            return null;

        JsonNode? id = request["id"]?.DeepClone();
        JsonArray ps = request["params"] as JsonArray ?? [];
        lock (_gate)
        {
            switch (method)
            {
                case "Connect":
                case "Initialize":
                case "get-instrument-status":
                    return Reply(id, State());
                case "SetTemperatureControl":
                case "TemperatureControl":
                    if (ps.Count > 3)
                        _temperature = new JsonObject
                        {
                            ["chamber_setting"] = ps[0]?.DeepClone(),
                            ["target_temperature"] = ps[1]?.DeepClone(),
                            ["temperature_difference"] = ps[2]?.DeepClone(),
                            ["turn_off_after_protocol"] = ps[3]?.DeepClone(),
                        };
                    break;
                case "LoadPlate":
                    // [first, last, left, right, plateDimensions as a JSON string (PascalCase WellsX, WellsY, ...) or null]
                    _plateLoaded = true;
                    if (ps.Count > 4 && ps[4] is JsonValue dims && dims.TryGetValue(out string? dimsJson))
                    {
                        try
                        {
                            JsonNode? plate = JsonNode.Parse(dimsJson);
                            _wellsX = Int(Get(plate, "wellsx")) ?? _wellsX;
                            _wellsY = Int(Get(plate, "wellsy")) ?? _wellsY;
                        }
                        catch (JsonException)
                        {
                            // not a plate description: keep the plate size
                        }
                    }
                    break;
                case "UnloadPlate":
                    // [null, loadNextPlate]
                    _plateLoaded = ps.Count > 1 && ps[1] is JsonValue next && next.TryGetValue(out bool loadNext) && loadNext;
                    break;
                case "EnableButton":
                    // [ordinal of DeviceButton, on]
                    if (ps.Count > 1 && Int(ps[0]) is int button && button >= 0 && button < _buttons.Length
                        && ps[1] is JsonValue on && on.TryGetValue(out bool isOn))
                        _buttons[button] = isOn;
                    break;
                case "StartScreen":
                    return StartScreen(id, ps, connection, closed);
                case "StopScreen":
                    _run?.Cancel();
                    break;
            }
        }
        return Reply(id, ""); // the RpcResponse shape the C# side acks with itself
    }

    /// <summary>
    /// params[0]: the screen id (number or digit string), or an object with screenId / ScreenID / scrId / id and optionally
    /// operationIds, iterations, wellsX, wellsY; params[1]: an array of operation ids. Defaults: operation 1, 1 iteration,
    /// the loaded plate's size (3 x 2 wells without one).
    /// </summary>
    string StartScreen(JsonNode? id, JsonArray ps, Connection connection, CancellationToken closed)
    {
        JsonNode? first = ps.Count > 0 ? ps[0] : null;
        int? screenId = Int(first) ?? Int(Get(first, "screenid", "scrid", "id"));
        if (screenId is not > 0)
            return Error(id, "StartScreen needs the screen id in params[0]");
        if (_run != null)
            return Error(id, $"screen {_runningScreen} is still running");

        JsonNode? opsNode = Get(first, "operationids", "opids") ?? (ps.Count > 1 ? ps[1] : null);
        List<int> operations = opsNode is JsonArray opsArray ? opsArray.Select(Int).OfType<int>().ToList() : [];
        if (operations.Count == 0)
            operations = [1];
        int iterations = Int(Get(first, "iterations")) ?? 1;
        int wellsX = Int(Get(first, "wellsx")) ?? _wellsX;
        int wellsY = Int(Get(first, "wellsy")) ?? _wellsY;

        _run = CancellationTokenSource.CreateLinkedTokenSource(closed);
        _runningScreen = screenId;
        _status = "DeviceStatusRunningProtocol";
        CancellationToken token = _run.Token;
        _ = Task.Run(() => Run(connection, screenId.Value, operations, iterations, wellsX, wellsY, token));
        return Reply(id, new JsonObject { ["screen_id"] = screenId, ["operations"] = new JsonArray(operations.Select(o => (JsonNode)o).ToArray()),
            ["iterations"] = iterations, ["wells_x"] = wellsX, ["wells_y"] = wellsY });
    }

    async Task Run(Connection connection, int screenId, List<int> operations, int iterations, int wellsX, int wellsY, CancellationToken token)
    {
        string started = Now();
        bool aborted = false;
        try
        {
            await Task.Delay(delayMs, token); // lets the answer to StartScreen go first
            await connection.Send(Frame("ScreenStartedMessage", new JsonObject
            {
                ["__type"] = "ScreenStartedMessage", ["ScreenID"] = screenId, ["SessionStartTime"] = started,
            }), token);
            for (int iteration = 1; iteration <= iterations; iteration++)
                for (int op = 0; op < operations.Count; op++)
                    for (int y = 1; y <= wellsY; y++)
                        for (int x = 1; x <= wellsX; x++)
                        {
                            await Task.Delay(delayMs, token);
                            // Reading grows with the well's position (A1 = 1, A2 = 2, ... row by row), the iteration and the operation.
                            double reading = 100.0 * ((y - 1) * wellsX + x) + 10.0 * (iteration - 1) + op;
                            var well = new JsonObject
                            {
                                ["scrId"] = screenId, ["opId"] = operations[op], ["t"] = Now(), ["i"] = iteration,
                                ["x"] = x, ["y"] = y, ["xr"] = 0, ["yr"] = 0, ["r"] = reading,
                            };
                            await connection.Send(Frame("operation_result",
                                new JsonObject { ["method"] = "operation_result", ["params"] = new JsonArray(well) }), token);
                        }
        }
        catch (OperationCanceledException)
        {
            aborted = true; // StopScreen, or the connection went away
        }
        catch (WebSocketException)
        {
            aborted = true;
        }
        finally
        {
            lock (_gate)
            {
                _run = null;
                _runningScreen = null;
                _status = "DeviceStatusIdle";
            }
        }
        if (connection.Socket.State == WebSocketState.Open)
            await connection.Send(Frame("ScreenEndedMessage", new JsonObject
            {
                ["__type"] = "ScreenEndedMessage", ["ScreenID"] = screenId, ["SessionStartTime"] = started,
                ["SessionFinishTime"] = Now(), ["SessionAborted"] = aborted,
            }));
    }

    JsonObject State() => new()
    {
        ["status"] = _status,
        ["plate_loaded"] = _plateLoaded,
        ["wells_x"] = _wellsX,
        ["wells_y"] = _wellsY,
        ["temperature"] = _temperature?.DeepClone(),
        ["buttons"] = new JsonObject(ButtonNames.Select((name, i) => KeyValuePair.Create(name, (JsonNode?)_buttons[i]))),
        ["screen_id"] = _runningScreen,
    };

    /// <summary>A device message: numeric id, outer method, params[0] the inner element.</summary>
    string Frame(string method, JsonObject inner) =>
        new JsonObject { ["id"] = Interlocked.Increment(ref _frameId), ["method"] = method, ["params"] = new JsonArray(inner) }.ToJsonString();

    static string Reply(JsonNode? id, JsonNode result) => new JsonObject { ["id"] = id, ["result"] = result }.ToJsonString();

    static string Error(JsonNode? id, string message) =>
        new JsonObject { ["id"] = id, ["error"] = new JsonObject { ["code"] = -32602, ["message"] = message } }.ToJsonString();

    static string Now() => DateTime.UtcNow.ToString("O");

    /// <summary>Property of an object by name, ignoring case and underscores; null otherwise.</summary>
    static JsonNode? Get(JsonNode? node, params string[] names) =>
        node is JsonObject obj ? obj.FirstOrDefault(p => names.Contains(p.Key.Replace("_", "").ToLowerInvariant())).Value : null;

    /// <summary>An integer given as a JSON number or a digit string; null otherwise.</summary>
    static int? Int(JsonNode? node) =>
        node is JsonValue value && (value.TryGetValue(out int i) || value.TryGetValue(out string? s) && int.TryParse(s, out i)) ? i : null;
}
