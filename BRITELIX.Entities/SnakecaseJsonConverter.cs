/*
 * Reads JSON into T, matching snake_case property names case-insensitively, and falls back to a
 * fresh T when the payload deserializes to null. Writing uses the caller's options unchanged.
 */
using System.Text.Json;

public class SnakeCaseJsonConverter<T> : System.Text.Json.Serialization.JsonConverter<T> where T : new()
{
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The options are copied, so the caller's instance keeps its own naming policy.
        var myOptions = new JsonSerializerOptions(options)
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            PropertyNameCaseInsensitive = true
        };

        var entity = JsonSerializer.Deserialize<T>(ref reader, myOptions);

        return entity ?? new T();
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        // Output keeps the caller's naming policy, so a value read from snake_case is written back
        // in snake_case only if the caller's options already specify it.
        JsonSerializer.Serialize<T>(writer, value, options);
    }
}
