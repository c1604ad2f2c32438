/*
 * Serves one WebSocket connection that speaks JSON-RPC. Execute accepts the socket from the
 * current HTTP context, then alternates between ReadMessage, which assembles one complete message,
 * and ProcessMessage, which dispatches it. Authorization, Connect, SetTemperatureControl,
 * LoadPlate, UnloadPlate and EnableButton are handled here; other messages, once authorized, go to
 * RpcClientMapper for the firmware side. The socket, the connection id and the claims from the
 * Authorization call live in instance fields, so Execute must run first, and Authorization must
 * come before other calls when auth is required. Temperature settings are cached as a comma string
 * on the shared WebSocketManager so that each later Connect can replay them.
 */
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebSockets;
using BRITELIX.DeviceProviderPyRunner;
using BRITELIX.DeviceProviderPyRunner.Dto;
using BRITELIX.DeviceProviderPyRunner.Dto.RpcRequestResponse;
using BRITELIX.DeviceProviderPyRunner.HelperClasses;
using BRITELIX.DeviceProviderPyRunner.WebSocketClient;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Extensions;
using BRITELIX.ErrorLogger;
using BRITELIX.Utilities;
using BRITELIX.Utilities.Auth;
using BRITELIX.Utilities.Services;

namespace BRITELIX.WebSocketServer.Messaging
{
    // WebSocket Messager
    public class WSMessageProcessor : IWSMessageProcessor
    {
        readonly IHttpContextAccessor _httpContextAccessor;
        readonly PyRunnerDeviceControlDispatcher _deviceControlDispatcher;
        private readonly IAuthService _authorizeService;
        /// <summary>
        /// Set by Execute after the handshake; ReadMessage and ProcessMessage throw while it is
        /// still null.
        /// </summary>
        WebSocket _webSocket;
        /// <summary>
        /// The HTTP connection id, used as the key in the shared ConnectedClients map and passed
        /// with every single-client send and firmware mapping; it stays empty until Execute sets
        /// it.
        /// </summary>
        string _connectionId = null;
        /// <summary>
        /// Claims of this client, filled by the Authorization call; CheckIfAuthorized unboxes the
        /// "Expiry" entry, so it must hold a DateTime. Stays null until Authorization succeeds or
        /// falls back to the anonymous set.
        /// </summary>
        IDictionary<string, object> userClaims = null;

        /// <summary>
        /// Project serializer for the RpcMessage envelope and the RpcResponse replies; the
        /// LoadPlate and temperature payloads use System.Text.Json with camel-case options instead.
        /// </summary>
        readonly BRITELIX.DeviceProviderPyRunner.JsonSerializer _serializer = new BRITELIX.DeviceProviderPyRunner.JsonSerializer();

        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;

        public WSMessageProcessor(IHttpContextAccessor httpContextAccessor,  IAuthService authorizeService, PyRunnerDeviceControlDispatcher deviceControlDispatcher) {
            _httpContextAccessor = httpContextAccessor;
            _authorizeService = authorizeService;
            _deviceControlDispatcher = deviceControlDispatcher;
        }

        /// <summary>
        /// Current capacity of receiveBuffer. ReadMessage grows the two together, and they keep the
        /// larger size for the rest of this connection.
        /// </summary>
        int maxMessageSize = 4096;

        // https://stackoverflow.com/questions/51032160/websocket-receiving-data-in-multiple-segments
        byte[] receiveBuffer = new byte[1024 * 4];
        
        /// <summary>
        /// Reads one whole message, possibly spread over several frames, into receiveBuffer and
        /// returns it as UTF-8 text. The flag is true once the peer has closed. Each frame lands
        /// directly after the previous one, so nothing is copied until the text is decoded.
        /// </summary>
        public async Task<(string message, bool isDone)> ReadMessage() {

            string message = String.Empty;

            bool done = false;

            if (_webSocket == null) {
                _logger.LogWithCallerDetails("Invalid WebSocket?", Serilog.Events.LogEventLevel.Error);
                throw new Exception("Invalid WebSocket?");
            }
            if (String.IsNullOrEmpty(_connectionId)) {
                _logger.LogWithCallerDetails("Invalid connectionId?", Serilog.Events.LogEventLevel.Error);
                throw new Exception("Invalid connectionId?");
            }

            WebSocketReceiveResult? webSocketReceiveResult = null;
            int messageCount = 0;
            do
            {
                // https://stackoverflow.com/questions/51032160/websocket-receiving-data-in-multiple-segments
                ArraySegment<byte> abySegment = new ArraySegment<byte>(receiveBuffer, messageCount, maxMessageSize - messageCount);

                // The segment starts after the bytes already received and spans the rest of the
                // buffer; after a 1000-byte frame in a 4096-byte buffer, the next read starts at
                // offset 1000 with room for 3096 bytes.
                webSocketReceiveResult = await _webSocket.ReceiveAsync(abySegment, CancellationToken.None);
                if (webSocketReceiveResult == null)
                {
                    throw new WebSocketException("WebSocket receive failure!");
                }

                messageCount += webSocketReceiveResult.Count;

                // A message that fills the buffer doubles it: 4096 of 4096 bytes received gives
                // 8192, and the next segment then offers 4096 fresh bytes. Without this step the
                // next segment would have zero length.
                if (messageCount >= maxMessageSize)
                {
                    _logger.LogWithCallerDetails("WebSocket receive buffer is too small for message ({maxMessageSize} Bytes). Buffer will be reallocated.", Serilog.Events.LogEventLevel.Warning);
                    maxMessageSize *= 2;
                    Array.Resize<byte>(ref receiveBuffer, maxMessageSize);
                }

                // Text is decoded only once the final frame has arrived; until then message stays
                // empty.
                if (webSocketReceiveResult.EndOfMessage)
                {
                    message = Encoding.UTF8.GetString(receiveBuffer, 0, messageCount);
                }


                // On a close frame the output side is closed in return, and done makes Execute
                // stop reading. Whatever text was decoded is still returned and processed.
                if (webSocketReceiveResult.MessageType == WebSocketMessageType.Close)
                {
                    await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Closed as requested.", CancellationToken.None).ConfigureAwait(false);
                    done = true;
                    break;
                }
                else if (webSocketReceiveResult.CloseStatus != null)
                {
                    // A close status on a non-Close result also ends reading, but no close frame
                    // is sent back here.
                    done = true;
                    break;
                }
            } while (!webSocketReceiveResult.EndOfMessage);

            // Zeroes the whole buffer so bytes of a longer earlier message cannot linger into a
            // later decode; messageCount restarts at zero on the next call.
            Array.Clear(receiveBuffer, 0, receiveBuffer.Length);

            return (message, done);
        }
        /// <summary>
        /// When the auth service requires auth, the client must hold claims whose Expiry is later
        /// than the current UTC time; otherwise it throws "Forbidden", which Execute catches before
        /// ending the connection. When auth is not required it never throws.
        /// </summary>
        private void CheckIfAuthorized() {

            // check if we require authrorization
            if (_authorizeService.AuthIsRequired) {
                if (userClaims == null || DateTime.UtcNow > (DateTime)userClaims["Expiry"])
                    throw new Exception("Forbidden");
            }
        }

        /// <summary>
        /// Dispatches one message and returns whether the read loop should stop. Every path here
        /// returns false, so only a close seen by ReadMessage or an exception ends the connection.
        /// An empty message, such as the one returned with a close, is dropped before any
        /// authorization check.
        /// </summary>
        private async Task<bool> ProcessMessage(string receiveMessage) {
            
            if (_webSocket == null) {
                _logger.LogWithCallerDetails("Invalid WebSocket?", Serilog.Events.LogEventLevel.Error);
                throw new Exception("Invalid WebSocket?");
            }
            if (String.IsNullOrEmpty(_connectionId)) {    
                _logger.LogWithCallerDetails("Invalid connectionId?", Serilog.Events.LogEventLevel.Error);
                throw new Exception("Invalid connectionId?");
            }

            if (String.IsNullOrEmpty(receiveMessage)) {
                return false;
            }

            // check for our methods that we will accept
            List<string> jsonRpcMethods = new List<string>() {
                "Authorization", "Connect",
                "SetTemperatureControl", "UnloadPlate", "LoadPlate", "EnableButton"
            };

            // The filter is a plain substring test on the raw text. A message with an unlisted
            // method that mentions one of these words anywhere is still parsed here, then falls to
            // the default case.
            if (jsonRpcMethods.Any(receiveMessage.Contains)) {

                var jsonMessage = _serializer.Deserialize(receiveMessage) as RpcMessage;
                // Every method except Authorization needs valid claims, so a client facing
                // required auth must send Authorization first.
                if (jsonMessage?.method != "Authorization")
                    CheckIfAuthorized();
                switch (jsonMessage?.method) {
                    case "Authorization":
                        // check for an authorization payload
                        try {

                            // Accepts only a string first parameter of the form "Bearer <token>"
                            // or "bearer <token>"; anything else throws into the catch below.
                            if (jsonMessage.@params is null || jsonMessage.@params.Length == 0 || jsonMessage.@params[0] is not String authPayload || (!authPayload.StartsWith("Bearer ") && !authPayload.StartsWith("bearer "))) {
                                _logger.LogWithCallerDetails("Invalid Authorization Rpc payload", Serilog.Events.LogEventLevel.Error);
                                throw new Exception("Invalid Authorization Rpc payload");
                            }

                            // Takes the second space-separated part; for "Bearer abc.def" this is
                            // "abc.def".
                            string base64Header = authPayload.Split(" ")[1];

                            // validate
                            userClaims = await _authorizeService.ClaimsFromJwtToken(base64Header);
                        }
                        catch (Exception ex) {
                            // Authorization Error.. check if real or anonymous authorization
                            if (_authorizeService.AuthIsRequired) {
                                // Any failure, whether a bad payload or a rejected token, ends the
                                // connection when auth is required, because the rethrow reaches
                                // Execute's catch.
                                throw;
                            }
                            else {
                                // Without required auth, a missing or failed token still yields an
                                // anonymous Administrator whose Expiry never passes, and the
                                // client is told it is authorized.
                                this.userClaims = new Dictionary<string, object>() {
                                        { "name", "Anonymous" }, { "role", "Administrator" },
                                        { "Expiry", DateTime.MaxValue }
                                    };
                            }
                        }

                        // send the client a response
                        var authRpcResponse = new RpcResponse();
                        authRpcResponse.id = jsonMessage.id;
                        authRpcResponse.result = "authorized";

                        // serialize to json and send
                        string authResponseMessage = _serializer.Serialize(authRpcResponse);
                        // The reply goes only to this socket and echoes the request id so the
                        // client can match it to its call.
                        await RpcWebSocketClient.SendMsgToSingleClient(_webSocket, authResponseMessage, _connectionId);

                        return false;
                    // Connect puts this socket in the shared ConnectedClients map so that
                    // broadcasts reach it, forwards the message for firmware mapping, then sends
                    // the current temperature settings.
                    case "Connect":
                        CheckIfAuthorized();

                        // send the client a response
                        var conRpcResponse = new RpcResponse();
                        conRpcResponse.id = jsonMessage.id;
                        conRpcResponse.result = "connected";

                        // serialize to json and send
                        string responseMessage = _serializer.Serialize(conRpcResponse);
                        await RpcWebSocketClient.SendMsgToSingleClient(_webSocket, responseMessage, _connectionId);

                        // add the _webSocket
                        // Means: all other message will be received after this message
                        ServiceCache.GetClassSocketManager<WebSocketManager>().ConnectedClients.TryAdd(_connectionId, _webSocket);

                        // make sure all firmware message are in ConnectedClients.
                        RpcClientMapper.MapperToFirmware(_connectionId, receiveMessage, _deviceControlDispatcher);

                        // check if we already have a temperature control reading
                        if (!ServiceCache.GetClassSocketManager<WebSocketManager>().IsDefaultTemperature)
                        {
                            // The cached string holds the four fields written by
                            // SetTemperatureControl; "1,37.5,0.5,False" gives chamber 1, target
                            // 37.5, difference 0.5 and turnOff false. The fields are parsed with
                            // the invariant culture, matching how they were written.
                            string[] temperatureDetail = ServiceCache.GetClassSocketManager<WebSocketManager>().TemperatureControlDetails.Split(",");
                            if (temperatureDetail.Length > 0 )
                            {
                                int chamberSetting = temperatureDetail[0] == null ? 0 : Convert.ToInt32(temperatureDetail[0].ToString());
                                double targetTemperature = temperatureDetail[1] == null ? 37.0 : Convert.ToDouble(temperatureDetail[1].ToString(), CultureInfo.InvariantCulture);
                                double differenceTemperature = temperatureDetail[2] == null ? 0 : Convert.ToDouble(temperatureDetail[2], CultureInfo.InvariantCulture);
                                bool turnOffAfterProtocol = temperatureDetail[3] == null ? false : Convert.ToBoolean(temperatureDetail[3]);
                                // Replayed settings go to the clients only, not to PyRunner,
                                // because isSendToPyRunner keeps its default of false.
                                await SetTemperatureControl(jsonMessage.id, chamberSetting, targetTemperature, differenceTemperature, turnOffAfterProtocol);
                            }

                        }
                        else
                        {
                            // With nothing cached, the defaults are broadcast.
                            // SetTemperatureControl also caches them and clears
                            // IsDefaultTemperature, so later Connect calls take the cached branch.
                            await SetTemperatureControl(jsonMessage.id, 0, 37.0, 0, false,false);
                        }

                        return false;
                    case "SetTemperatureControl":
                        // A request with fewer than four parameters is ignored and gets no reply.
                        if (jsonMessage.@params != null && jsonMessage.@params.Length > 3) // 0- chamberSetting, 1- temperature, 2- differenceBetweenTemperatures, 3- turnOnHeaterAfterProtocol 
                        {
                            // Parameters 0 and 3 are unboxed directly, so they must arrive as a
                            // boxed int and a boxed bool; parameters 1 and 2 go through their text
                            // form with the invariant culture.
                            int chamberSetting = jsonMessage.@params[0] == null ? 0 : (int)jsonMessage.@params[0];
                            double targetTemperature = jsonMessage.@params[1] == null ? 37.0 : Convert.ToDouble(jsonMessage.@params[1].ToString(), CultureInfo.InvariantCulture);
                            double differenceTemperature = jsonMessage.@params[2] == null ? 0 : Convert.ToDouble(jsonMessage.@params[2].ToString(), CultureInfo.InvariantCulture);
                            bool turnOffAfterProtocol = jsonMessage.@params[3] == null ? false : (bool)jsonMessage.@params[3];
                            // Unlike the replay in Connect, an explicit request is also forwarded
                            // to PyRunner.
                            await SetTemperatureControl(jsonMessage.id, chamberSetting, targetTemperature, differenceTemperature, turnOffAfterProtocol,true);
                           
                        }

                        return false;
                    case "LoadPlate":      
                        //  to test this command to Firmware
                        //'{"jsonrpc": "2.0", "method": "LoadPlate", "params": ["{\"Barcode0\" :\"123456A\"}"]}' 
                        var options = new JsonSerializerOptions
                        {
                            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                            Converters = {
                                    new JsonStringEnumMemberConverter(JsonNamingPolicy.CamelCase)
                            }
                        };

                        // The raw message is parsed a second time into the typed plate request,
                        // with camel-case property names and enum member names.
                        var plateRequest = System.Text.Json.JsonSerializer.Deserialize<RpcPlateLoadRequest>(receiveMessage, options);
                        // Load Plate Deseriaize
                        if (plateRequest?.Params != null && plateRequest.Params.Count > 0)
                        {
                            // The dynamic cast lets the runtime pick the Deserialize overload that
                            // matches the element's actual type; the sample above sends the
                            // barcode order as a JSON string.
                            BarcodeOrder barcodeOrder = System.Text.Json.JsonSerializer.Deserialize<BarcodeOrder>((dynamic)plateRequest.Params[0], options);
                            PlateDimensions plateDimensions = null;
                            // Plate dimensions are optional and stay null when only one parameter
                            // is sent.
                            if (plateRequest.Params.Count > 1 && plateRequest.Params[1] is { } loadPlateObject)
                            {
                                plateDimensions = System.Text.Json.JsonSerializer.Deserialize<PlateDimensions>((dynamic)plateRequest.Params[1], options);
                            }
                            _deviceControlDispatcher.LoadPlate(barcodeOrder, plateDimensions);
                        }
                        return false;
                    case "UnloadPlate":
                        // Unload takes no parameters; the dispatcher always receives false here.
                        _deviceControlDispatcher.UnloadPlate(false);
                        return false;
                    case "EnableButton":
                        // {"jsonrpc": "2.0", "method": "EnableButton", "params": ["LoadBtn","True"]}
                        // {"jsonrpc": "2.0", "method": "EnableButton", "params": ["UnloadBtn","false"]}
                        if (jsonMessage.@params is not null && jsonMessage.@params.Length > 0)
                        {
                            // A null first parameter selects LOAD_EJECT; otherwise its text is
                            // matched to a DeviceButton name, ignoring case. An unknown name makes
                            // the request do nothing.
                            var buttonTypeValue = jsonMessage?.@params[0] == null ? PyRunnerEnumTypes.DeviceButton.LOAD_EJECT.ToString() : jsonMessage?.@params[0]?.ToString();
                            bool innerValueParsed = Enum.TryParse(buttonTypeValue, true, out PyRunnerEnumTypes.DeviceButton button);
                            if (innerValueParsed)
                            {
                                // A missing or null second parameter means false. Otherwise
                                // Convert.ToBoolean accepts "True" or "false" in any case and
                                // throws on other text, which ends the connection.
                                bool turnOffOnClick = jsonMessage.@params.Length < 2 || jsonMessage?.@params[1] == null ? false : Convert.ToBoolean(jsonMessage.@params[1].ToString());
                                _deviceControlDispatcher.EnableButton(button, turnOffOnClick);
                            }
                        }
                        return false;
                    default:
                        // Unlisted methods leave the switch and continue to the generic forwarding
                        // below.
                        jsonMessage = null;
                        break;
                }

            }

            // Messages that reach here carry no listed keyword or an unlisted method; they still
            // need authorization before they are mapped to firmware.
            CheckIfAuthorized();

            // make sure all firmware message are in ConnectedClients.
            RpcClientMapper.MapperToFirmware(_connectionId, receiveMessage, _deviceControlDispatcher);

            return false;

        }

        /// <summary>
        /// Broadcasts the given settings to every connected client as a TEMPERATURE_SETTING message
        /// and records them on the shared WebSocketManager for later Connect calls. When
        /// isSendToPyRunner is true, it also passes them to the dispatcher as a
        /// SET_TEMPERATURE_CONTROL request.
        /// </summary>
        private async Task SetTemperatureControl(string requestId, int chamberTemperatureSetting, double targetTemperature, double temperatureDifference, bool turnOffAfterProtocol,bool isSendToPyRunner=false)
        {
            JsonSerializerOptions options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

            string cacheSttingsEnumType = Entities.EnumTypes.CacheSettings.TEMPERATURE_SETTING.ToEnumMemberAttrValue();
            // Send to all client
            var temperatureResponse = new TemperatureControlResponse
            {
                Id = requestId,
                Method = cacheSttingsEnumType,
                Params = new RpcRequestParams
                {
                    ChamberSetting = chamberTemperatureSetting,
                    TargetTemperature = targetTemperature,
                    DiffTemperature = temperatureDifference,
                    SetOffAfterProtocol = turnOffAfterProtocol
                }
            };

            // Numbers use the invariant culture and the bool becomes "True" or "False", matching
            // the parsing in the Connect case; the values 1, 37.5, 0.5 and false are stored as
            // "1,37.5,0.5,False".
            string[] tempControlSettingsArr = { chamberTemperatureSetting.ToString(CultureInfo.InvariantCulture), targetTemperature.ToString(CultureInfo.InvariantCulture), temperatureDifference.ToString(CultureInfo.InvariantCulture), turnOffAfterProtocol.ToString() };

            ServiceCache.GetClassSocketManager<WebSocketManager>().TemperatureControlDetails = string.Join(",", tempControlSettingsArr);
            // Any call, including the defaults sent on Connect, marks the cache as holding real
            // settings.
            ServiceCache.GetClassSocketManager<WebSocketManager>().IsDefaultTemperature = false;

            var resultJson = System.Text.Json.JsonSerializer.Serialize(temperatureResponse, options);

            await RpcWebSocketClient.SendMsgToAllClient(resultJson);
            if (isSendToPyRunner)
            {
                cacheSttingsEnumType = PyRunnerEnumTypes.WebSocketRequest.SET_TEMPERATURE_CONTROL.ToEnumMemberAttrValue();
                // The dispatcher is called only when the request enum has a member value string.
                if (!String.IsNullOrEmpty(cacheSttingsEnumType))
                {
                    _deviceControlDispatcher?.SetTemperatureSetting(cacheSttingsEnumType, chamberTemperatureSetting, targetTemperature, temperatureDifference, turnOffAfterProtocol);
                }
            }
        }


        /// <summary>
        /// Runs the whole life of one connection: it takes the connection id, accepts the WebSocket
        /// from the current request, then reads and processes messages until ReadMessage reports a
        /// close or an exception escapes. Every error, including "Forbidden" from
        /// CheckIfAuthorized, is logged here instead of being rethrown.
        /// </summary>
        public async Task Execute() {

            try {
                // get our connectionId
                var webSocketContext = _httpContextAccessor.HttpContext;
                if (webSocketContext == null) {
                    throw new Exception("Invalid HttpContext?");
                }
                // Set before the socket is accepted, so the finally block can remove this
                // connection from ConnectedClients even if the handshake fails.
                _connectionId = webSocketContext.Connection.Id.ToString();
                if (String.IsNullOrEmpty(_connectionId)) {
                    throw new Exception("Invalid connectionId?");
                }

                _webSocket = await webSocketContext.WebSockets.AcceptWebSocketAsync();
                if (_webSocket == null) {
                    throw new Exception("Invalid WebSocket?");
                }

                // manage listening loop here
                bool doneReading = false;
                string receiveMessage;
                // Each pass handles exactly one complete message; the loop ends on the flag from
                // ReadMessage or the result of ProcessMessage.
                do {
                    // get the message that was sent to w
                    (receiveMessage, doneReading) = await ReadMessage();

                    // process it
                    bool endLoop = await ProcessMessage(receiveMessage);

                    // end it?
                    if (endLoop)
                        doneReading = true;

                } while (!doneReading);

            }
            catch (Exception ex) {
                _logger.LogWithCallerDetails("", Serilog.Events.LogEventLevel.Error, ex);
            }
            finally {

                // remove from our connectionmap
                if (!String.IsNullOrEmpty(_connectionId)) {
                    WebSocket removeWebSocket;
                    // Removal runs on every exit path, whether or not Connect ever added the
                    // socket; the result of TryRemove is ignored.
                    ServiceCache.GetClassSocketManager<WebSocketManager>().ConnectedClients.TryRemove(_connectionId, out removeWebSocket);
                }

                // if our _webSocket isn't either closed or aborted, close it
                if (_webSocket != null) {
                    try {
                        // Closing can fail on a socket that is already closed or aborted; such
                        // failures are handed to the shared ExceptionThrower.
                        await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "closed", CancellationToken.None);
                    }
                    catch (Exception ex) {
                        // throw to the exception handler
                        ServiceCache.GetClassExceptionThrower<ExceptionThrower>().Throw(new BRITELIXException(ex));
                    }
                }

            }
        }
    }
}
