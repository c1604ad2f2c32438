using BRITELIX.ErrorLogger;
using BRITELIX.Utilities.WebSocketClient;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Reflection;
using BRITELIX.Utilities.Services;

namespace BRITELIX.Utilities;

public sealed class Notify
{
    private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
    private static readonly JsonSerializerOptions _exceptionSerializerOptions = new()
    {
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            Modifiers =
            {
                typeInfo =>
                {
                    foreach (JsonPropertyInfo property in typeInfo.Properties)
                    {
                        if (typeof(MethodBase).IsAssignableFrom(property.PropertyType))
                        {
                            property.ShouldSerialize = (_, _) => false;
                        }
                    }
                }
            }
        }
    };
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
            string serialisedMessage = JsonSerializer.Serialize(exceptionMessage, _exceptionSerializerOptions);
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
