using System.Net.WebSockets;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace BRITELIX.Utilities.WebSocketClient
{
    /// <summary>
    /// Represents a manager for WebSocket connections, allowing tracking
    /// and management of connected clients.
    /// </summary>
    public sealed class WebSocketManager
    {
       public string LastTemperature = string.Empty;
       public string OnInstrumentConfigurationChanged = string.Empty;
       public string OnStatusChanged = string.Empty;
       public Queue<string> MsgQueue= new Queue<string>();
       public string ApiBaseAddress = string.Empty;
       public  bool IsDefaultTemperature = true;
       public string TemperatureControlDetails =string.Empty;
        /// <summary>
        /// Gets a thread-safe dictionary of connected WebSocket clients,
        /// keyed by a unique client identifier.
        /// </summary>
        public ConcurrentDictionary<string, WebSocket> ConnectedClients { get; } = new ConcurrentDictionary<string, WebSocket>();

    }

    
}
