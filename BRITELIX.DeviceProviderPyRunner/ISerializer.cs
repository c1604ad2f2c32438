/*
 * Turns RPC request and response messages into JSON strings, and reads JSON back either untyped or
 * into a given reference type.
 */
using BRITELIX.DeviceProviderPyRunner.Dto.RpcRequestResponse;

namespace BRITELIX.DeviceProviderPyRunner;

/// <summary>
/// Serializer interface
/// </summary>
internal interface ISerializer
{
    string Serialize(RpcMessage rpcMessage);
    string Serialize(RpcResponse rpcMessage);
    object Deserialize(string jsonData);
    T DeserializeObject<T>(string message) where T : class;
}
