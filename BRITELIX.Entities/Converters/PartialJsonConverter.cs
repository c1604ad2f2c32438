/*
 * Wraps whatever the options deserialize for T in a PartialType<T>, and writes only the wrapped
 * Value, so the wrapper never appears in JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Converters;

public class PartialJsonConverter<T> : JsonConverter<PartialType<T>>
{
    public override PartialType<T> Read(ref Utf8JsonReader reader,
                                        Type typeToConvert,
                                        JsonSerializerOptions options)
    {
        try
        {
            var value = (T?)System.Text.Json.JsonSerializer.Deserialize(ref reader, typeof(T), options);
            return new PartialType<T>(value);
        }
        catch (Exception)
        {
            // On failure, an empty or whitespace string becomes default(PartialType<T>) when the
            // converted type's qualified name contains "Date". Any other failure is rethrown.
            var localValue = reader.GetString();
            if (string.IsNullOrWhiteSpace(localValue) &&
                (typeToConvert.AssemblyQualifiedName?.Contains("Date") ?? false))
            {
                return default;
            }
            else throw;
        }
    }

    public override void Write(Utf8JsonWriter writer,
                               PartialType<T> value,
                               JsonSerializerOptions options)
    {
        System.Text.Json.JsonSerializer.Serialize(writer, value.Value, options);
    }
}
