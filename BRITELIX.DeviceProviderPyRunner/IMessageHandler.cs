/*
 * Describes a WebSocket message channel: start or close the connection, send and receive string
 * messages, and raise events when it opens or closes with an exception.
 */
using System.Net.WebSockets;

namespace BRITELIX.DeviceProviderPyRunner;

/// <summary>
/// Interface using for the MessageHandler
/// </summary>
internal interface IMessageHandler
{
    bool IsConnected { get; }

    event Action<Exception> ConnectionClosed;

    event Action ConnectionOpened;
    Task<string> ReceiveAsync(CancellationToken cancellationToken);
    Task SendAsync(string message, CancellationToken cancellationToken);

    Task StartConnection();
    Task CloseAsync(Exception ex);
}
