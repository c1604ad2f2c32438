using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using BRITELIX.DeviceProviderPyRunner.HelperClasses;

namespace BRITELIX.DeviceProviderPyRunner.Dto.RpcRequestResponse;

/// <summary>
/// A request message.
/// </summary>
/// <see href="https://www.jsonrpc.org/specification#request_object">JSON-RPC Specification</see>
[DataContract]
public class RpcMessage
{
    /// <summary>
    /// The function to invoke.
    /// </summary>
    [DataMember(IsRequired = true)]
    public string method;

    /// <summary>
    /// The arguments to pass to the function.
    /// </summary>
    [DataMember(IsRequired = false)]
    public object[] @params;

    /// <summary>
    /// An identifier for the reply to this message.
    /// </summary>
    [DataMember(IsRequired = false)]
    public string id;
}
/// <summary>
/// System.Text.Json request shape with the same JSON-RPC keys as RpcMessage, but with a Guid id and
/// a typed method.
/// </summary>
public class RpcPlateLoadRequest
{
    [JsonPropertyName("id")]
    public Guid? Id { get; set; }

    /// <summary>
    /// Nullable, so a request can leave the method unset.
    /// </summary>
    [JsonPropertyName("method")]
    public PyRunnerEnumTypes.WebSocketRequest? Method { get; set; }

    /// <summary>
    /// Arguments are untyped, so their order and types must match what the method expects.
    /// </summary>
    [JsonPropertyName("params")]
    public List<object> Params { get; set; }
}
