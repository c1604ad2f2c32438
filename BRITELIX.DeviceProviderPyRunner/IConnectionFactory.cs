/*
 * Opens a WebSocket to a given endpoint, optionally cancellable by token.
 */
using System.Net.WebSockets;

namespace BRITELIX.DeviceProviderPyRunner
{
    public interface IConnectionFactory
    {
        Task<WebSocket> ConnectAsync(
            Uri endpoint,
            CancellationToken cancellationToken = default);
    }
}
