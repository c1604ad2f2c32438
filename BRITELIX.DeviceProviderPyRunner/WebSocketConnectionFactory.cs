/*
 * Opens a ClientWebSocket to the endpoint and returns it already connected; the token, which
 * WebSocketMessageHandler cancels after ten seconds, aborts the attempt.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.DeviceProviderPyRunner
{

    internal class WebSocketConnectionFactory : IConnectionFactory
    {
        public async Task<WebSocket> ConnectAsync(Uri endpoint, CancellationToken cancellationToken = default)
        {
            var socket = new ClientWebSocket();
            await socket.ConnectAsync(endpoint, cancellationToken);
            return socket;
        }
    }
}
