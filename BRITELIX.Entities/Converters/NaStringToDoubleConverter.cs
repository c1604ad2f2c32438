/*
 * Reads doubles that may arrive as null, the string "NA", numeric strings or numbers, and writes
 * NaN back as JSON null. Null reads as NaN but "NA" reads as 0.0, so "NA" comes back out as 0, not
 * null.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Converters;
public class NaStringToDoubleConverter : JsonConverter<double>
{
    public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return double.NaN;
        }
        
        if (reader.TokenType == JsonTokenType.String)
        {
            var stringValue = reader.GetString();
            
            if (stringValue == "NA")
            {
                return 0.0;
            }

            // Invariant culture makes "1.5" parse the same under any locale, and
            // NumberStyles.Float accepts exponents such as "2e3".
            if (double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedValue))
            {
                return parsedValue;
            }
        }
        
        // A string that didn't parse also reaches here, where GetDouble throws because the token
        // isn't a number.
        return reader.GetDouble();
    }
    
    public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
    {
        if (double.IsNaN(value))
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteNumberValue(value);
    }
}
