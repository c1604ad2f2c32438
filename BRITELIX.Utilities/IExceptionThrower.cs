/*
 * Contract for throwing a BRITELIXException together with a WebSocket connection.
 */
using System.Net.WebSockets;

namespace BRITELIX.Utilities
{
    public interface IExceptionThrower
    {
        void Throw(BRITELIXException source, WebSocket clientId);
    }
}
