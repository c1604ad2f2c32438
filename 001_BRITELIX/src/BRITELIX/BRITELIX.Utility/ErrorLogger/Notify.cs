using BRITELIX.ErrorLogger;
using BRITELIX.Utilities.WebSocketClient;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using BRITELIX.Utilities.Services;

namespace BRITELIX.Utilities;

public sealed class Notify
{
    private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
    /// <summary>
    /// Notifies listeners of the error by sending a serialized message through all connected WebSocket clients.
    /// </summary>
    /// <param name="exceptionMessage">The exception Message from the structured responce code explaining the error occurred, server-side.</param>
    public void NotifyErrorMessage(string exceptionMessage, WebSocket? clientId = null)
    {
        if (!string.IsNullOrEmpty(exceptionMessage))
        {
            string serialisedMessage = JsonSerializer.Serialize(exceptionMessage);
            byte[] messageBytes = Encoding.UTF8.GetBytes(serialisedMessage);
            var arraySegmentMessage = new ArraySegment<byte>(messageBytes, 0, messageBytes.Length);
            if (clientId == null)
            {
                ServiceCache.GetClassSocketManager<WebSocketManager>()!.ConnectedClients.Values.ToList().ForEach(async client =>
                {
                    await _logger.NotifyErrorMessage(client, arraySegmentMessage);
                });
            }
            else
            {
                _logger.NotifyErrorMessage(clientId, arraySegmentMessage);
            }

        }
    }

    /// <summary>
    /// Notifies listeners of the error by sending a serialized message through all connected WebSocket clients.
    /// </summary>
    /// <param name="exceptionMessage">The exception Message from BRITELIX.Utilities.BRITELIXExceptions raised server-side.</param>
    public void NotifyException(BRITELIXException exceptionMessage, WebSocket? clientId = null)
    {
        if (!string.IsNullOrEmpty(exceptionMessage.Message))
        {
            string serialisedMessage = JsonSerializer.Serialize(exceptionMessage);
            byte[] messageBytes = Encoding.UTF8.GetBytes(serialisedMessage);
            var arraySegmentMessage = new ArraySegment<byte>(messageBytes, 0, messageBytes.Length);
            if (clientId == null)
            {
                ServiceCache.GetClassSocketManager<WebSocketManager>()!.ConnectedClients.Values.ToList().ForEach(async client => {
                    await _logger.NotifyErrorMessage(client, arraySegmentMessage); 
                });
            }
            else
            {
                _logger.NotifyErrorMessage(clientId, arraySegmentMessage);
            }

        }
    }

}
