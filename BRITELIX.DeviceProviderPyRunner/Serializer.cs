/*
 * Turns RpcMessage and RpcResponse objects into JSON text and reads incoming text back.
 * DataContractJsonSerializer handles the params and result values and the typed reads, while
 * DeserializeObject uses System.Text.Json. Outgoing messages are assembled as strings around the
 * serialized params or result. The read paths log or swallow the failures they catch and return
 * null.
 */
using BRITELIX.DeviceProviderPyRunner.Dto.RpcRequestResponse;
using BRITELIX.Entities.Converters;
using BRITELIX.ErrorLogger;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.Json;

namespace BRITELIX.DeviceProviderPyRunner
{
    public class JsonSerializer : ISerializer
    {
        private DataContractJsonSerializer serializer;
        private DataContractJsonSerializer deserializerRequest;
        private DataContractJsonSerializer deserializerResponse;
        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
        /// <summary>
        /// Known types come from KnownType attributes on the runtime type, so a subclass can add
        /// its own.
        /// </summary>
        public JsonSerializer()
        {
            // extract known types from the KnownType attribute
            IEnumerable<Type> knownTypes = this.GetType()
                .GetCustomAttributes<KnownTypeAttribute>()
                .Select(x => x.Type);

            initSerializers(knownTypes);
        }

        public JsonSerializer(IEnumerable<Type> knownTypes)
        {
            initSerializers(knownTypes);
        }

        private void initSerializers(IEnumerable<Type> knownTypes)
        {
            // All three serializers share these settings. Always emitting type information writes
            // a __type hint for objects, and format "O" writes dates in round-trip ISO 8601.
            DataContractJsonSerializerSettings settings = new()
            {
                EmitTypeInformation = EmitTypeInformation.Always,
                DateTimeFormat = new DateTimeFormat("O"),
                KnownTypes = knownTypes
            };
            this.serializer = new DataContractJsonSerializer(typeof(object), settings);
            this.deserializerRequest = new DataContractJsonSerializer(typeof(RpcMessage), settings);
            this.deserializerResponse = new DataContractJsonSerializer(typeof(RpcResponse), settings);
        }

        public string Serialize(RpcMessage rpcMessage)
        {
            // The id and method are inserted between quotes as given; only params passes through
            // the serializer. Null params become an empty string: id 5, method ping and no params
            // give {"id": "5", "method": "ping", "params": ""}.
            string jsonString = $"{{\"id\": \"{rpcMessage?.id}\", \"method\": \"{rpcMessage?.method}\", \"params\": " + this.SerializeObject(rpcMessage?.@params is null ? "" : rpcMessage?.@params) + "}";
            return jsonString;
        }

        public string Serialize(RpcResponse rpcMessage)
        {
            // A null result is written as an empty string, so a reply with no result carries
            // "result": "".
            string result = this.SerializeObject(rpcMessage?.result is null ? "" : rpcMessage?.result);
            return $"{{\"id\": \"{rpcMessage?.id}\", \"result\": {result}}}";
        }

        private string SerializeObject(object obj)
        {
            using MemoryStream ms = new MemoryStream();
            try
            {
                this.serializer?.WriteObject(ms, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
                // Failures are logged and yield an empty string.
                return string.Empty;
            }
        }

        public object? Deserialize(string jsonData)
        {
            // Tries the request shape first and falls back to the response shape; returns null if
            // neither read succeeds.
            if (deserializerRequest != null)
            {
                RpcMessage? result = (RpcMessage)this.DeserializeCore(deserializerRequest, jsonData);
                if (result != null)
                    return result;
            }
            if (deserializerResponse != null)
            {
                RpcResponse? result = (RpcResponse)this.DeserializeCore(deserializerResponse, jsonData);
                if (result != null)
                    return result;
            }
            return null;
        }

        private object? DeserializeCore(DataContractJsonSerializer deserializer, string jsonData)
        {
            try
            {
                using MemoryStream ms = new MemoryStream(Encoding.Default.GetBytes(jsonData));
                return deserializer.ReadObject(ms);
            }
            catch (SerializationException ex)
            {
                // Only SerializationException is caught; other exceptions reach the caller.
                _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
            }
            return null;
        }

        public T? DeserializeObject<T>(string message) where T : class
        {
            try
            {
                JsonSerializerOptions serializationOptions = JsonSerializationOptions.SerializationOptions();
                // Any exception, including malformed JSON, gives null, so callers treat null as
                // unreadable input.
                return System.Text.Json.JsonSerializer.Deserialize<T>(message, serializationOptions);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
