/*
 * Reads a JSON array into a List<T?> for decimal, double, float or int, accepting both numeric
 * tokens and numeric strings, and writes the list back as an array. Entries that can't be read
 * become null instead of failing, so positions stay aligned with the input. Writing marks those
 * null entries with the string "undefined". For any other T, reading gives a list of nulls and
 * writing skips non-null items.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Converters;

/// <summary>
/// The struct constraint makes T? a Nullable&lt;T&gt;, so each slot can hold "no value".
/// </summary>
internal class StringToGenericNullableListConverter<T> : JsonConverter<List<T?>>
    where T : struct, IConvertible
{
    public override List<T?> Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        var list = new List<T?>();
        
        // Any token other than an array start yields an empty list.
        if (reader.TokenType == JsonTokenType.StartArray)
        {
            // The loop stops on EndArray, leaving the reader positioned on the array's last token.
            while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
            {
                if (reader.TokenType == JsonTokenType.String)
                {
                    // Each typeof check picks the parser for the concrete T, and the (T)(object)
                    // cast unboxes the parsed value back to T. The styles differ by type.
                    // "1,234.5" parses to 1234.5 for double, float and decimal because thousands
                    // separators are allowed. For int, "1,234" fails and becomes null.
                    if (typeof(T) == typeof(decimal) && decimal.TryParse(reader.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalValue))
                        list.Add((T)(object)decimalValue);
                    else if (typeof(T) == typeof(double) && double.TryParse(reader.GetString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var doubleValue))
                        list.Add((T)(object)doubleValue);
                    else if (typeof(T) == typeof(float) && float.TryParse(reader.GetString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var floatValue))
                        list.Add((T)(object)floatValue);
                    else if (typeof(T) == typeof(int) && int.TryParse(reader.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var intValue))
                        list.Add((T)(object)intValue);
                    else
                        list.Add(default);
                }
                else if (reader.TokenType == JsonTokenType.Number)
                {
                    // Unlike the string branch, these getters throw when the number doesn't fit T,
                    // for example 2.5 when T is int. Float is read through GetDouble and then
                    // narrowed.
                    if (typeof(T) == typeof(decimal))
                        list.Add((T)(object)reader.GetDecimal());
                    else if (typeof(T) == typeof(double))
                        list.Add((T)(object)reader.GetDouble());
                    else if (typeof(T) == typeof(float))
                        list.Add((T)(object)(float)reader.GetDouble());
                    else if (typeof(T) == typeof(int))
                        list.Add((T)(object)reader.GetInt32());
                    else
                        list.Add(default);
                }
                else
                {
                    // Booleans, nulls and any other tokens add a null entry, which keeps the
                    // positions in step with the input.
                    list.Add(default);
                }
            }
        }

        return list;
    }

    public override void Write(Utf8JsonWriter writer, List<T?> value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        foreach (var item in value)
        {
            // Null entries are written as "undefined". On a later read that string fails to parse,
            // so it comes back as null.
            if (!item.HasValue)
                writer.WriteStringValue("undefined");
            else if (typeof(T) == typeof(decimal))
                writer.WriteNumberValue((decimal)(object)item.Value);
            else if (typeof(T) == typeof(double))
                writer.WriteNumberValue((double)(object)item.Value);
            else if (typeof(T) == typeof(float))
                writer.WriteNumberValue((float)(object)item.Value);
            else if (typeof(T) == typeof(int))
                writer.WriteNumberValue((int)(object)item.Value);
        }
        
        writer.WriteEndArray();
    }
}
