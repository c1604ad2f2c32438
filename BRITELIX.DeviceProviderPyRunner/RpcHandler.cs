/*
 * Sends JSON-RPC style requests over an IMessageHandler connection and matches the device's
 * replies to them by id. A receive loop also forwards every incoming message to connected web
 * clients, saves it through WellResults and acknowledges it. SendRequestAsync registers a
 * TaskCompletionSource under a fresh id before sending. StartListening's loop hands each received
 * message to ProcessReceivedMessage, which completes that source when a reply without a "method"
 * field arrives. A 12-second timer sends a fixed string once no message has arrived for that long.
 * Dispose cancels the token that the loop and every send share, and fails all pending requests.
 */
using BRITELIX.DeviceProviderPyRunner.Dto;
using BRITELIX.DeviceProviderPyRunner.Dto.RpcRequestResponse;
using BRITELIX.DeviceProviderPyRunner.WebSocketClient;
using BRITELIX.ErrorLogger;
using BRITELIX.Utilities.Services;
using BRITELIX.Utilities.WebSocketClient;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace BRITELIX.DeviceProviderPyRunner
{
    internal class RpcHandler: IDisposable
    {
        #region Fields

        private readonly IMessageHandler _connection;
        private readonly ISerializer _serializer;
        private readonly TaskScheduler _scheduler;
        private bool _isDisposed = false;
        private readonly CancellationTokenSource _disconnectSource = new CancellationTokenSource();
        /// <summary>
        /// Maps each outstanding request id to the source its caller awaits. An entry leaves when
        /// ProcessReceivedMessage pairs a reply with it, or when the request's timeout or a
        /// disconnect fires.
        /// </summary>
        private readonly IDictionary<string, TaskCompletionSource<object>> _pendingReplies = new ConcurrentDictionary<string, TaskCompletionSource<object>>();
        /// <summary>
        /// Static, so ids are unique across every RpcHandler in the process, not per instance.
        /// </summary>
        private static int _currentMsgId = 0;
        private System.Timers.Timer _connectionTimer;
        #endregion

        #region Properties

        public object CallbackTarget { get; set; }
        /// <summary>
        /// How long a request may wait for its reply before its task is cancelled; SendAsyncCore
        /// reads it once per request when it starts that request's timer.
        /// </summary>
        public TimeSpan AcknowledgeTimeout { get; set; } = TimeSpan.FromSeconds(10);
        private readonly int retryCount = 3;
        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
        private IServiceScopeFactory _serviceScopeFactory;
        #endregion

        #region Constructors

        public RpcHandler(IMessageHandler messageHandler, ISerializer serializer, object callbackTarget = null, TaskScheduler receiveContext = null, IServiceScopeFactory serviceScopeFactory = null)
        {
            _connection = messageHandler ?? throw new ArgumentNullException(nameof(messageHandler));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            _scheduler = receiveContext ?? TaskScheduler.Current;
            _serviceScopeFactory = serviceScopeFactory;

            if (callbackTarget != null)
            {
                CallbackTarget = callbackTarget ?? throw new ArgumentNullException(nameof(callbackTarget));
            }
            // Sets the static base address that WellResults uses, taken from the shared socket
            // manager, before any message is processed.
            WellResults.apiBaseAddress = ServiceCache.GetClassSocketManager<WebSocketManager>().ApiBaseAddress;
            configureConnectionTimer();
        }

        private void configureConnectionTimer()
        {
            if (_connectionTimer == null)
            {
                // Fires every 12 seconds and repeats. StartListening stops and restarts it on each
                // received message, so a tick happens only after 12 seconds without traffic.
                _connectionTimer = new System.Timers.Timer(12000);
                _connectionTimer.Elapsed += OnConnectionTimerEvent;
                _connectionTimer.AutoReset = true;
                _connectionTimer.Enabled = true;
                // If the connection is not yet up, the timer stays stopped until the first
                // received message restarts it in StartListening.
                if (!_connection.IsConnected)
                {
                    _connectionTimer.Stop();
                }
            }
        }

        private async void OnConnectionTimerEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                // Sent on the shared token so Dispose cancels it. This handler is async void, so
                // failures are caught and logged here and never reach the timer.
                await _connection.SendAsync("C28FE9E1-E49C-4CCF-98A6-169BEBD8D3C5", _disconnectSource.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
            }
        }
        #endregion

        #region Methods

        public Task<object> SendRequestAsync(string method, params object[] parameters)
        {
            // Interlocked keeps ids unique under concurrent callers. The uint cast keeps the text
            // positive after the counter wraps: int.MaxValue + 1 becomes int.MinValue, which casts
            // to 2147483648.
            uint currentMsgId = (uint)Interlocked.Increment(ref _currentMsgId);

            RpcMessage messageObject = new RpcMessage()
            {
                id = currentMsgId.ToString(),
                method = method,
                @params = parameters
            };

            string message = _serializer.Serialize(messageObject);

            return SendAsyncCore(currentMsgId.ToString(), message);
        }

        private async Task<object> SendAsyncCore(string msgId, string message)
        {
            TaskCompletionSource<object> messageTCS = new TaskCompletionSource<object>();
            // Registered before sending, so a reply that arrives right after the send still finds
            // its entry.
            _pendingReplies.Add(msgId, messageTCS);

            // Linked to the disconnect token, so either Dispose or the timeout ends the wait. The
            // using keeps it alive until the reply task has finished.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(_disconnectSource.Token);
            cts.CancelAfter(AcknowledgeTimeout);
            // On timeout or disconnect, the entry is dropped and the caller sees a cancelled task.
            // TrySetCanceled does nothing if a reply has already completed the task.
            cts.Token.Register(() =>
            {
                _pendingReplies.Remove(msgId);
                messageTCS.TrySetCanceled();
            });

            try
            {
                await _connection.SendAsync(message, _disconnectSource.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failed send closes the whole connection, and the rethrow leaves the pending
                // entry for the timeout to remove.
                await _connection.CloseAsync(ex).ConfigureAwait(false);
                throw;
            }

            return await messageTCS.Task.ConfigureAwait(false);
        }

        public async Task StartListening()
        {
            // Runs until Dispose; any receive failure also ends the loop.
            while (!_isDisposed)
            {
                string message = null;
                try
                {
                    message = await _connection.ReceiveAsync(_disconnectSource.Token);
                }
                catch (Exception ex)
                {
                    // Only this exact exception text counts as the device dropping the socket. In
                    // that case a PyCoreDisconnected notification with id -1 is built and
                    // processed like a received message, so web clients and WellResults see it,
                    // and then the loop ends.
                    if (ex.Message.ToString().Equals("The remote party closed the WebSocket connection without completing the close handshake."))
                    {
                        message = "{\"id\": -1, \"method\": \"PyCoreDisconnected\", \"params\": []}";
                        await Task.Run(async () => await ProcessReceivedMessage(message).ConfigureAwait(false)).ConfigureAwait(false);
                        break;
                    }
                    else break;
                }

                try
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        // Stop followed by Start resets the 12-second interval, so timer ticks
                        // only follow silence.
                        if (_connectionTimer != null)
                        {
                            _connectionTimer.Stop();
                            _connectionTimer.Start();
                        }
                        // Awaited, so messages are processed one at a time in arrival order.
                        await Task.Run(async () => await ProcessReceivedMessage(message).ConfigureAwait(false)).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
                }
            }
        }

        private async Task ProcessReceivedMessage(string serializedData)
        {
            try
            {
                // a reply of the device to one of our requests completes what SendAsyncCore awaits
                if (_serializer.DeserializeObject<JsonObject>(serializedData) is { } reply && !reply.ContainsKey("method")
                    && _pendingReplies.Remove(reply["id"]?.ToString() ?? string.Empty, out var pendingReply))
                {
                    // Hands the raw JSON node under "result" to the awaiting caller. A reply id of
                    // 5 and one of "5" both read as "5" above, so either matches the key
                    // SendAsyncCore stored.
                    pendingReply.TrySetResult(reply["result"]);
                }

                // Resets the static save flags before this message's save attempts.
                WellResults.operationResultSaveStatus = true;
                WellResults.failureCount = 0;

                // The message is broadcast only when at least one web client socket is open.
                if (ServiceCache.GetClassSocketManager<WebSocketManager>().ConnectedClients.Values.Any(p => p.State == System.Net.WebSockets.WebSocketState.Open))
                {
                    RpcWebSocketClient.SendMsgToAllClient(serializedData);
                }

                // Each pass saves the message again. The device is acknowledged only after a pass
                // leaves the status true with fewer than retryCount (3) failures. The loop ends
                // through that break or once failureCount reaches 3, so it depends on the save
                // updating these static fields.
                do
                {
                    await WellResults.SaveOperationResultsList(serializedData, _serviceScopeFactory);

                    if (WellResults.operationResultSaveStatus && WellResults.failureCount < retryCount)
                    {
                        await SendResponseToPyRunner(serializedData);
                        break;
                    }

                } while (WellResults.failureCount < retryCount);

                // If saving still failed, the flags are reset and the string "connect" is sent on
                // the device connection.
                if (!WellResults.operationResultSaveStatus && WellResults.failureCount <= retryCount)
                {
                    WellResults.operationResultSaveStatus = true;
                    WellResults.failureCount = 0;
                    await _connection.SendAsync("connect", default(CancellationToken));
                }
            }
            catch (Exception ex)
            {
                // Any exception here is logged and swallowed, so StartListening goes on with the
                // next message.
                _logger.LogWithCallerDetails(ErrorMessages.RPCMESSAGEPROCESSFAILED, LogEventLevel.Error, ex);
            }
        }

        private async Task SendResponseToPyRunner(string serializedData)
        {
            // Acknowledges every message that parses, except FIRMWARE_SEARCH, with an empty result
            // under the same id.
            RpcResponseMessage responseMessage = _serializer.DeserializeObject<RpcResponseMessage>(serializedData);
            if (responseMessage is not null && responseMessage.Method != HelperClasses.PyRunnerEnumTypes.WebSocketRequest.FIRMWARE_SEARCH)
            {
                RpcResponse response = new RpcResponse() { id = responseMessage.Id.ToString(), result = "" };
                string responseJson = _serializer.Serialize(response);
                await _connection.SendAsync(responseJson, CancellationToken.None);
            }
        }

        public async void SentToFirmware(string json, string clientId)
        {
            try
            {
                await _connection.SendAsync(json, CancellationToken.None);
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
            }
        }

        public void Dispose()
        {
            // Guarded, so a second Dispose does nothing.
            if (!_isDisposed)
            {
                _isDisposed = true;
                try
                {
                    if (_connectionTimer is not null)
                    {
                        _connectionTimer.Stop();
                        _connectionTimer.Elapsed -= OnConnectionTimerEvent;
                        _connectionTimer.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWithCallerDetails("Dispose _connectionTimer ", LogEventLevel.Error, ex);
                }

                // Cancelling fires each pending request's registration, which removes and cancels
                // that request. It also aborts sends and receives on the shared token. The loop
                // below cancels whatever remains.
                _disconnectSource.Cancel();
                (_connection as IDisposable)?.Dispose();
                foreach (TaskCompletionSource<object> item in _pendingReplies.Values)
                {
                    item.TrySetCanceled();
                }
            }
        }

        #endregion
    }
}
