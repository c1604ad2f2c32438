/*
 * Plain holder pairing a call identifier and method name with that call's parameters.
 */
namespace BRITELIX.WebSocketServer.Messaging
{
    public class TemperatureControlResponse
    {
        public string Id { get; set; }
        public string Method { get; set; }
        public RpcRequestParams Params { get; set; }
    }
}
