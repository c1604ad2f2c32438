/*
 * Converts arrays of nullable numbers to and from JSON arrays in which a missing element is
 * written as the string "undefined", so Read and Write round-trip each other. Only decimal,
 * double, float and int element types are handled, and any other T throws at the first element
 * that has a value.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Converters;

public class GenericNullableArrayConverter<T> : JsonConverter<T?[]> where T : struct, IConvertible
{
  public override T?[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
  {
    // A token other than StartArray skips the loop and yields an empty array.
    var values = new List<T?>();
    if (reader.TokenType == JsonTokenType.StartArray)
    {
      while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
      {
        // Each number must fit T exactly: for T = int, an element 1.5 fails TryGetInt32 and falls
        // through to the throw.
        if (reader.TokenType == JsonTokenType.Number)
        {
          if (typeof(T) == typeof(decimal) && reader.TryGetDecimal(out decimal decimalValue))
          {
            // Boxing to object lets the checked cast reach T?, because decimal cannot be cast
            // straight to a generic T.
            values.Add((T?)(object)decimalValue);
          }
          else if (typeof(T) == typeof(double) && reader.TryGetDouble(out double doubleValue))
          {
            values.Add((T?)(object)doubleValue);
          }
          else if (typeof(T) == typeof(float) && reader.TryGetSingle(out float floatValue))
          {
            values.Add((T?)(object)floatValue);
          }
          else if (typeof(T) == typeof(int) && reader.TryGetInt32(out int intValue))
          {
            values.Add((T?)(object)intValue);
          }
          else
          {
            // this really shouldnt happen its only setup for decimal,double,float and int
            throw new JsonException();
          }
        }
        else if (reader.TokenType == JsonTokenType.String && reader.GetString() != null && reader.GetString().Equals("undefined", StringComparison.OrdinalIgnoreCase))
        {
          // The match ignores case, so "Undefined" and "UNDEFINED" both become null; a JSON null
          // element or any other string throws instead.
          values.Add(null);
        }
        else
        {
          // this also shouldnt happen
          throw new JsonException();
        }
      }
    }
    return values.ToArray();
  }

  public override void Write(Utf8JsonWriter writer, T?[] value, JsonSerializerOptions options)
  {
    writer.WriteStartArray();
    foreach (var val in value)
    {
      // Writing null as "undefined" lets Read map it back, so {1.5, null} with T = double becomes
      // [1.5,"undefined"].
      if (val == null)
      {
        writer.WriteStringValue("undefined");
      }
      else if (typeof(T) == typeof(decimal))
      {
        writer.WriteNumberValue((decimal)(object)val.Value);
      }
      else if (typeof(T) == typeof(double))
      {
        writer.WriteNumberValue((double)(object)val.Value);
      }
      else if (typeof(T) == typeof(float))
      {
        writer.WriteNumberValue((float)(object)val.Value);
      }
      else if (typeof(T) == typeof(int))
      {
        writer.WriteNumberValue((int)(object)val.Value);
      }
      else
      {
        throw new JsonException();
      }
    }
    writer.WriteEndArray();
  }
}
