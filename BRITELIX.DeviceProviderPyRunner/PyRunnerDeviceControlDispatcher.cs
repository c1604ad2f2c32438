/*
 * Drives an instrument's PyRunner over a WebSocket. Connect builds a chain of
 * WebSocketMessageHandler, RpcHandler and PyRunnerProxy for HostAddress and opens the socket on a
 * background thread. Once the socket opens, the dispatcher starts the RPC listener and performs
 * the Connect handshake with the local IANA time zone and the UTC time, then pushes the cached
 * temperature settings. Each call to the handler's CloseAsync, including resets after failed or
 * canceled requests, raises ConnectionClosed, and the dispatcher answers by calling Connect again,
 * which replaces the whole chain. The plate, button, stack and temperature commands return without
 * waiting for the device.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Extensions.Configuration;
using BRITELIX.DeviceProviderPyRunner.Dto;
using BRITELIX.DeviceProviderPyRunner.HelperClasses;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Extensions;
using BRITELIX.ErrorLogger;
using BRITELIX.Utilities.Services;
using BRITELIX.Utilities.WebSocketClient;
using Serilog.Events;
using Timer = System.Timers.Timer;
using TimeZoneConverter;
using Microsoft.Extensions.DependencyInjection;


namespace BRITELIX.DeviceProviderPyRunner
{
    public class PyRunnerDeviceControlDispatcher : IPyRunnerServiceCallback
    {
        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
        private Timer _longConnectionErrorTimer = new();
        private ConcurrentDictionary<CachedSettings, object> _settingsStates = new();
        /// <summary>
        /// Default barcode; the public constructor replaces it with the TransferPlateBarcode
        /// configuration entry.
        /// </summary>
        private string TransferPlateBarcode = "TELVALIN-ATP-V1";
        /// <summary>
        /// These three fields form one chain that Connect replaces together, and every command
        /// checks its link for null, so calls made before the first Connect send nothing.
        /// </summary>
        private IPyRunnerService _pyClient;
        private RpcHandler _rpcHandler;
        private IMessageHandler _connectionHandler;
        public object? Message { get; set; }
        public Guid? LastScreen { get; private set; }

        private readonly ISerializer _serializer = new PyRunnerJsonSerializer();
        private IServiceScopeFactory _serviceScope;

        /// <summary>
        /// Chains to the internal constructor with no proxy or handler, so nothing is connected
        /// until Connect is called. InstrumentAddress must be an absolute URI: new Uri throws for a
        /// missing or malformed value.
        /// </summary>
        public PyRunnerDeviceControlDispatcher(IConfiguration Configuration, IServiceScopeFactory serviceScope) : this(null) 
        {

            var instrumentAddress = new Uri(Configuration["InstrumentAddress"]);
            _serviceScope = serviceScope;
            HostAddress = instrumentAddress ?? throw new ArgumentNullException("hostAddress");
            TransferPlateBarcode = Configuration["TransferPlateBarcode"];
            // SimulationMode is optional and defaults to false; when it is present,
            // Convert.ToBoolean accepts only true or false, ignoring case, and throws
            // FormatException for anything else.
            var simulationMode = Configuration["SimulationMode"] != null ? Convert.ToBoolean(Configuration["SimulationMode"]) : false;
            if (simulationMode)
            {
                UriBuilder uriBuilder = new UriBuilder(instrumentAddress);
                uriBuilder.Host = "localhost";
                HostAddress = uriBuilder.Uri;
            }
        }

        /// <summary>
        /// Lets a proxy and handler be supplied directly. The timer is set up here as one-shot, so
        /// it elapses once, 30 seconds after OnConnectionClosed starts it.
        /// </summary>
        internal PyRunnerDeviceControlDispatcher(
            IPyRunnerService deviceProxy = null,
            IMessageHandler messageHandler = null)
        {
            _pyClient = deviceProxy;
            _connectionHandler = messageHandler;
            _longConnectionErrorTimer.AutoReset = false;
            _longConnectionErrorTimer.Interval = 30000;
            _longConnectionErrorTimer.Elapsed += (s, e) =>
            {
            };
        }

        public event EventHandler<EventArgs> RunProtocolEvent;

        /// <summary>
        /// Target of the next Connect; set by the public constructor or by Connect(string).
        /// </summary>
        public Uri HostAddress { get; private set; }

        /// <summary>
        /// Method to send message to firmware PyRunner
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="clientId">client id</param>
        public void SentToFirmware(string message, string clientId)
        {
            // Forwards to the current RpcHandler; before the first Connect the message is not
            // sent.
            if (_rpcHandler != null)
                _rpcHandler.SentToFirmware(message, clientId);
        }

        /// <summary>
        /// Connect to PyRunner provides two way communication (including call back service) using WebSockets.
        /// </summary>
        public void Connect()
        {
            // Unsubscribe from previous handler and chain if exists. The new connection (chain) will be created.
            if (_connectionHandler != null)
            {
                // Detaching the old handler's events means a close raised by the replaced socket
                // can no longer trigger another reconnect through this dispatcher.
                _connectionHandler.ConnectionOpened -= OnConnectionOpened;
                _connectionHandler.ConnectionClosed -= OnConnectionClosed;
            }
            // The old RpcHandler is disposed before a new one is built on the new handler.
            _rpcHandler?.Dispose();
            // Create new chain if host is present
            if (HostAddress != null)
            {
                // A new handler is created on every call. Its StartConnection retries every two
                // seconds, with a ten-second connect timeout per try, until the socket is open,
                // and raises ConnectionOpened on success.
                _connectionHandler =
                    new WebSocketMessageHandler(HostAddress);

                // Subscribe to events being forwarded from handler to proxy
                _connectionHandler.ConnectionOpened += OnConnectionOpened;
                _connectionHandler.ConnectionClosed += OnConnectionClosed;

                // RpcHandler ties the socket to the serializer and to this dispatcher as callback;
                // PyRunnerProxy turns typed commands into its requests.
                _rpcHandler = new RpcHandler(_connectionHandler, _serializer, this, serviceScopeFactory: _serviceScope);
                if (_rpcHandler != null)
                    _pyClient = new PyRunnerProxy(_rpcHandler);

                // Open connection to server on a separate thread and return immediately.
                Task.Run(() => _connectionHandler.StartConnection());
            }
        }
        /// <summary>
        /// Connect to PyRunner provides two way communication (including call back service) using WebSockets.
        /// </summary>
        /// <param name="remoteAddress"></param>
        public void Connect(string remoteAddress)
        {
            // A malformed address throws UriFormatException here, before the existing chain is
            // touched.
            HostAddress = new Uri(remoteAddress);
            Connect();
        }
        /// <summary>Method to send initialize request PyRunner</summary>
        public void Initialize()
        {
            // Sent without waiting; if the request ends canceled, the connection is reset (see
            // SendRequestInBackground).
            if (_pyClient != null)
                SendRequestInBackground(_pyClient.Initialize, "E0016", nameof(Initialize));
        }

        public bool ScreeInProgress { get; }

        /// <summary>Method to send unlock stacks request to PyRunner</summary>
        public void UnlockStacks()
        {
            if (_pyClient != null)
                SendRequestInBackground(_pyClient.UnlockStacks, "E0034", nameof(UnlockStacks));
        }

        /// <summary> Method to send run protocol request to PyRunner</summary>
        public void RunProtocol()
        {
            // Only raises RunProtocolEvent; nothing is sent over the socket from here.
            this.RunProtocolEvent?.Invoke(this, new EventArgs());
        }

        public void OnPlateStackMeasurementStarted(string screenID, DateTime timePoint)
        {
        }
        /// <summary>
        /// A disconnect reported by the device is handled like a failed request: the socket is
        /// closed, and ConnectionClosed then leads to a fresh Connect.
        /// </summary>
        public void PyCoreDisconnected(string message)
        {
            ResetConnection();
        }
        private void OnConnectionOpened()
        {
            // This runs inside StartConnection while it still holds the handler's socket lock.
            // Running the handshake inline would wait on that same lock in SendAsync, so the
            // listener and the handshake are moved to pool threads.
            if (_rpcHandler != null)
            {
                Task.Run(_rpcHandler.StartListening);
                Task.Run(() =>
                {
                    // Connect and wait
                    if (_connectionHandler != null)
                    {
                        // Retries the handshake while the socket stays open. A timeout
                        // (TaskCanceledException) retries directly, any other failure first resets
                        // the connection, and a successful pass breaks out, so the handshake and
                        // the temperature push run once per opened socket.
                        while (_connectionHandler.IsConnected)
                        {
                            try
                            {
                                PyConnect();
                                // Temperature settings are pushed only after the Connect handshake
                                // has returned.
                                SetTemperatureToPyRunner();
                            }
                            catch (TaskCanceledException)
                            {
                                // Connection to server was timed out, need to reconnect
                                continue;
                            }
                            catch (Exception ex)
                            {
                                OnFailedRequest(nameof(Connect), ex, "E0006");
                                continue;
                            }
                            break;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Blocks until the device answers Connect. GetResult rethrows the request's own exception
        /// rather than an AggregateException, which the catch blocks in OnConnectionOpened rely on.
        /// </summary>
        public void PyConnect() 
        { 
            if (_pyClient != null)
                _pyClient.Connect(GetUnixTimeZone(), DateTime.UtcNow).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Starts the one-shot 30-second timer and immediately builds a new chain; the exception
        /// argument is not used.
        /// </summary>
        private void OnConnectionClosed(Exception? ex)
        {
            _longConnectionErrorTimer.Start();
            Connect();
        }
        /// <summary>
        /// Both failure paths ignore their arguments and close the connection.
        /// </summary>
        private void OnNoResponseFromDevice(string function, Exception ex,
            string errorCode)
        {
            ResetConnection();
        }
        private void OnFailedRequest(string function, Exception ex,
            string errorCode)
        {
            ResetConnection();
        }
        /// <summary>
        /// async void, so callers do not wait for the close. CloseAsync logs its own errors and
        /// raises ConnectionClosed in its finally block, which calls Connect again.
        /// </summary>
        private async void ResetConnection()
        {
            _logger.LogWithCallerDetails(
                "Closing connection to device.",
                LogEventLevel.Error);
            // The new Exception carries only the default message, which becomes the close
            // description.
            if (_connectionHandler != null)
                await _connectionHandler.CloseAsync(new Exception());

        }

        private string GetUnixTimeZone()
        {
            string timeZone = string.Empty;
            // Clears cached zone data so that TimeZoneInfo.Local reflects a time zone change made
            // while the process runs.
            TimeZoneInfo.ClearCachedData();
            // Maps the Windows zone id to its IANA name, e.g. "W. Europe Standard Time" to
            // "Europe/Berlin".
            TZConvert.TryWindowsToIana(TimeZoneInfo.Local.Id, out timeZone);
            // An empty string is sent when the mapping leaves timeZone null.
            return timeZone ?? string.Empty;
        }

        /// <summary>
        /// Calling taskFactory starts the request on the caller's thread. An exception thrown
        /// synchronously by taskFactory is logged and resets the connection.
        /// </summary>
        private void SendRequestInBackground(Func<Task> taskFactory, string errorCode = "E0006",
            [CallerMemberName] string callerName = "")
        {
            try
            {
                var request = taskFactory();
                // Task.Run with a Func<Task> unwraps the request, so the continuation sees its
                // canceled state; only a canceled request leads to a reset here.
                Task.Run(() => request).ContinueWith(t =>
                {
                    if (t.IsCanceled)
                    {
                        OnNoResponseFromDevice(callerName, t.Exception, errorCode);
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails(
                    "",
                    LogEventLevel.Error,
                    ex);
                OnFailedRequest(callerName, ex, errorCode);
            }
        }

        /// <summary>
        /// Method to send temperature control request to PyRunner
        /// </summary>
        /// <param name="method">Method to be called with temperature setting in Pyrunner</param>
        /// <param name="chamberTemperatureSetting">Temperature setting</param>
        /// <param name="targetTemperature">Target temperature</param>
        /// <param name="temperatureDifference">Temperature difference</param>
        /// <param name="turnOffAfterProtocol">Temperature on/off</param>
        public void SetTemperatureSetting(string method, int chamberTemperatureSetting, double targetTemperature, double temperatureDifference, bool turnOffAfterProtocol)
        {
            // The returned task is discarded, so this returns before the device replies.
            if (_pyClient != null) _pyClient.SetTemperatureControl(method, chamberTemperatureSetting, targetTemperature, temperatureDifference, turnOffAfterProtocol);
        }

        /// <summary>
        /// Get temperature settings from cache and send it to PyRunner
        /// </summary>
        private void SetTemperatureToPyRunner()
        {
            // Nothing is sent while the cached settings are the defaults.
            if (!ServiceCache.GetClassSocketManager<WebSocketManager>().IsDefaultTemperature)
            {
                // TemperatureControlDetails is read positionally as chamber setting, target,
                // difference and turn-off flag; e.g. "2,37.5,0.5,true" gives 2, 37.5, 0.5 and
                // true.
                var settings = ServiceCache.GetClassSocketManager<WebSocketManager>().TemperatureControlDetails.Split(",");
                if (settings.Length > 0)
                {
                    int chamberTemperatureSetting = settings[0] != null ? Convert.ToInt32(settings[0].ToString()) : 0;
                    // InvariantCulture fixes the dot as decimal separator whatever the machine's
                    // culture.
                    double targetTemperature = settings[1] != null ? Convert.ToDouble(settings[1].ToString(), CultureInfo.InvariantCulture) : 37.0;
                    double temperatenceDifference = settings[2] != null ? Convert.ToDouble(settings[2], CultureInfo.InvariantCulture) : 0.0;
                    bool turnOffAfterProtocol = settings[3] != null ? Convert.ToBoolean(settings[3]) : false;
                    // The wire method name comes from the enum member's attribute value; if that
                    // value is null, nothing is sent.
                    var temperatureControl = PyRunnerEnumTypes.WebSocketRequest.SET_TEMPERATURE_CONTROL.ToEnumMemberAttrValue();
                    if (temperatureControl != null)
                        SetTemperatureSetting(temperatureControl, chamberTemperatureSetting, targetTemperature, temperatenceDifference, turnOffAfterProtocol);
                }
            }
        }

        /// <summary>
        /// Method to send unload plate to PyRunner
        /// </summary>
        public void UnloadPlate(bool loadNextPlate = false)
        {
            // Same pattern as the other plate and button commands: look up the wire name, then
            // send without waiting for the reply.
            if (_pyClient != null)
            {
                var unloadPlate = PyRunnerEnumTypes.WebSocketRequest.UNLOAD_PLATE.ToEnumMemberAttrValue();
                if (unloadPlate != null)
                    _pyClient.UnloadPlate(unloadPlate, loadNextPlate);
            }
        }

        /// <summary>
        /// Method to send load plate to PyRunner
        /// </summary>
        /// <param name="barcodeSettings">Barcode settings</param>
        public void LoadPlate(BarcodeOrder barcodeSettings, PlateDimensions plateDimensions = null)
        {
            // barcodeSettings must not be null, because the proxy reads its four priorities.
            if (_pyClient != null)
            {
                var loadPlate = PyRunnerEnumTypes.WebSocketRequest.LOAD_PLATE.ToEnumMemberAttrValue();
                if (loadPlate != null)
                    _pyClient.LoadPlate(loadPlate, barcodeSettings, plateDimensions);
            }
        }

        /// <summary>
        /// Method to send soft plate movement button request to PyRunner
        /// </summary>
        /// <param name="deviceButton">Device lock buttons both left and right</param>
        /// <param name="onOrOff">On/off</param>
        public void EnableButton(PyRunnerEnumTypes.DeviceButton deviceButton, bool onOrOff)
        {
            if (_pyClient != null)
            {
                var enableButton = PyRunnerEnumTypes.WebSocketRequest.ENABLE_BUTTON.ToEnumMemberAttrValue();
                if (enableButton != null)
                    _pyClient.EnableButton(enableButton, deviceButton, onOrOff);
            }
        }

        /// <summary>
        /// Key type of _settingsStates.
        /// </summary>
        private enum CachedSettings
        {
            SoftPlateMovement = 0,
            PlateLoadTimer = 1,
            TemperatureSetting = 2,
        }
    }
}
