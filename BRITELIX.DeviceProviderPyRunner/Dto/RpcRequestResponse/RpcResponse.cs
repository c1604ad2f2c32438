using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using BRITELIX.DeviceProviderPyRunner.HelperClasses;

namespace BRITELIX.DeviceProviderPyRunner.Dto.RpcRequestResponse;

/// <summary>
/// A response message.
/// </summary>
[DataContract]
public class RpcResponse
{
    /// <summary>
    /// The returned value.
    /// </summary>
    [DataMember(IsRequired = true)]
    public object result;

    /// <summary>
    /// The id of the message this is a response to.
    /// </summary>
    [DataMember(IsRequired = true)]
    public string id;
}
/// <summary>
/// Incoming message read with System.Text.Json; the meaning of Params depends on Method.
/// </summary>
public class RpcResponseMessage
{
    /// <summary>
    /// Integer id, unlike the Guid id of RpcPlateLoadRequest; null when absent.
    /// </summary>
    [JsonPropertyName("id")]
    public int? Id { get; set; }

    /// <summary>
    /// Not nullable, so a missing method reads as the enum's default value.
    /// </summary>
    [JsonPropertyName("method")]
    public PyRunnerEnumTypes.WebSocketRequest Method { get; set; }

    [JsonPropertyName("params")]
    public object Params { get; set; }
}
