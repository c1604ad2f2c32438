/*
 * Reads an enum from JSON either as a name, ignoring case, or as a defined integer value, and
 * always writes it back as the integer.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Converters;

public class JsonEnumStringOrNumberConverter<T> : JsonConverter<T> where T : struct, Enum
{
  public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
  {
    if (reader.TokenType == JsonTokenType.String)
    {
      if (Enum.TryParse(reader.GetString(), ignoreCase: true, result: out T enumString))
      {
        return enumString;
      }
    }
    else if (reader.TokenType == JsonTokenType.Number)
    {
      var enumValue = reader.GetInt32();
      // A number with no matching member is not cast, so 7 for an enum without a member 7 reaches
      // the throw.
      if (Enum.IsDefined(typeof(T), enumValue))
      {
        return (T)(object)enumValue;
      }
    }
    throw new JsonException($"Unable to convert {reader.GetString()} to enum {typeof(T)}.");
  }

  public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
  {
    // Names read from JSON are not kept, because the output is always the numeric value.
    writer.WriteNumberValue(Convert.ToInt32(value));
  }
}
