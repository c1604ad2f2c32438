/*
 * Writes text messages to the web client sockets held by the shared WebSocketManager. It can send
 * to one newly connected socket, to every connected client, or to one client chosen by id. A
 * single static semaphore allows only one send at a time across all these paths and all sockets,
 * since a WebSocket supports only one outstanding send at a time. Send errors are logged rather
 * than rethrown.
 */
using BRITELIX.ErrorLogger;
using BRITELIX.Utilities.Services;
using BRITELIX.Utilities.WebSocketClient;
using Serilog.Events;
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.DeviceProviderPyRunner.WebSocketClient
{
    /// <summary>
    /// class is use to  convert  message and then send to client.
    /// </summary>
    public static class RpcWebSocketClient
    {
        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
        /// <summary>
        /// An initial count of 1 makes this a mutex. Every send in this class must release it in a
        /// finally, or later sends wait forever.
        /// </summary>
        private static SemaphoreSlim socketLock = new SemaphoreSlim(1);
        // Process/send all Queue messages whenever client exixt/connect 
        public static async Task SendAllQueueMessages(WebSocket webSocket)
        {
            try
            {
                try
                {
                    _logger.LogWithCallerDetails($"Start {nameof(RpcWebSocketClient)}.", LogEventLevel.Information);

                    //copy from old code for instrumentConfigurationChanged
                    var messageDequeue = ServiceCache.GetClassSocketManager<WebSocketManager>().OnInstrumentConfigurationChanged;
                    // Held across all three cached sends, so nothing else is written to any socket
                    // in between. This keeps them in order: configuration, then status, then
                    // temperature.
                    await socketLock.WaitAsync();
                    // Each cached message is sent only if it is non-empty; missing ones are
                    // skipped.
                    if (!string.IsNullOrEmpty(messageDequeue))
                    {
                        _logger.LogWithCallerDetails($" On Instrument Configuration Changed  send to all clients.", LogEventLevel.Information);

                        byte[] data = Encoding.UTF8.GetBytes(messageDequeue);
                        var segment = new ArraySegment<byte>(data, 0, data.Length);

                        // Asynchronously send the data to the client. 
                        await webSocket.SendAsync(segment, WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
                    }

                    // copy from old code for statusChanged
                    messageDequeue = ServiceCache.GetClassSocketManager<WebSocketManager>().OnStatusChanged;
                    if (!string.IsNullOrEmpty(messageDequeue))
                    {
                        _logger.LogWithCallerDetails($"On Status Changed  send to all clients.", LogEventLevel.Information);
                        byte[] data = Encoding.UTF8.GetBytes(messageDequeue);
                        var segment = new ArraySegment<byte>(data, 0, data.Length);

                        await webSocket.SendAsync(segment, WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
                    }

                    // copy from old code for temperature
                    messageDequeue = ServiceCache.GetClassSocketManager<WebSocketManager>().LastTemperature;
                    if (!string.IsNullOrEmpty(messageDequeue))
                    {
                        _logger.LogWithCallerDetails($"Last temperature  send to all clients.", LogEventLevel.Information);
                        byte[] data = Encoding.UTF8.GetBytes(messageDequeue);
                        var segment = new ArraySegment<byte>(data, 0, data.Length);

                        await webSocket.SendAsync(segment, WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
                    }
                    return;
                }
                catch (Exception ex)
                {
                    _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
                    return;
                }
                finally
                {
                    // Released on both the normal return and the logged failure.
                    socketLock.Release();
                }
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
            }
        }
        // Send message to all client clients - WebClient
        public static async Task SendMsgToAllClient(string message)
        {
            // Values of the client dictionary; each socket is visited once per call.
            var clients = ServiceCache.GetClassSocketManager<WebSocketManager>().ConnectedClients.Values;
            try
            {
                _logger.LogWithCallerDetails($"Start {nameof(RpcWebSocketClient)}.", LogEventLevel.Information);
                byte[] data = Encoding.UTF8.GetBytes(message);
                var segment = new ArraySegment<byte>(data, 0, data.Length);
                // iterate on all connected client to send the message
                foreach (WebSocket webSocket in clients)
                {
                    bool lockTaken = false;
                    try
                    {
                        // Sockets that already have a close status are skipped without taking the
                        // lock.
                        if (webSocket.CloseStatus == null)
                        {
                            // The lock is taken per socket, so other senders can interleave
                            // between clients but never during a single send.
                            await socketLock.WaitAsync();
                            lockTaken = true;
                            // Asynchronously send the data to the client. 
                            await webSocket.SendAsync(segment, WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
                        }
                        else continue;
                    }
                    catch (Exception ex)
                    {
                        // One client's failure is logged, and the remaining clients still get the
                        // message.
                        _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
                        continue;
                    }
                    finally
                    {
                        // Released only when it was acquired, so a skipped socket or a failed wait
                        // does not over-release the semaphore.
                        if (lockTaken)
                        {
                            socketLock.Release();
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
                return;
            }
        }

        // Send message to a connected single client - WebClient
        public static Task SendMsgToSingleClient(string message, string clientId)
        {
            // An unknown id yields the default pair, whose Value is null, and the overload then
            // sends nothing.
            WebSocket socketClient = ServiceCache.GetClassSocketManager<WebSocketManager>().ConnectedClients.FirstOrDefault(k => k.Key == clientId).Value;
            return SendMsgToSingleClient(socketClient, message, clientId);
        }
        // Send message to a connected single client - WebClient
        public static async Task SendMsgToSingleClient(WebSocket socketClient, string message, string clientId)
        {
            if (socketClient != null)
            {
                // Only sockets without a close status are written to.
                if (socketClient.CloseStatus == null)
                {
                    try
                    {
                        byte[] data = Encoding.UTF8.GetBytes(message);
                        var segment = new ArraySegment<byte>(data, 0, data.Length);
                        try
                        {
                            await socketLock.WaitAsync();
                            await socketClient.SendAsync(segment, WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
                            return;
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
                            return;
                        }
                        finally
                        {
                            // Released whether SendAsync succeeds or throws.
                            socketLock.Release();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
                    }
                }
            }
        }
    }
}
