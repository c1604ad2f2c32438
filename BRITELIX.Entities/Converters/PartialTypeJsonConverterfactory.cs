/*
 * Lets one registered factory serve every closed PartialType<T>. CanConvert matches on the generic
 * definition, and CreateConverter builds a PartialJsonConverter for the same T through reflection.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Converters;

public class PartialTypeJsonConverterfactory : JsonConverterFactory
{
    public override bool CanConvert(System.Type typeToConvert)
    {
        var canConvert = false;
        if (typeToConvert.IsGenericType &&
            typeToConvert.GetGenericTypeDefinition() == typeof(PartialType<>))
        {
            canConvert = true;
        }

        return canConvert;
    }

    public override JsonConverter CreateConverter(System.Type typeToConvert,
                                                  JsonSerializerOptions options)
    {
        // For PartialType<int> the single generic argument is int, which yields a
        // PartialJsonConverter<int>.
        var genericStgType = typeToConvert.GetGenericArguments()[0];

        JsonConverter converter =
            Activator.CreateInstance(
                typeof(PartialJsonConverter<>).MakeGenericType(genericStgType))
            as JsonConverter ?? throw new NullReferenceException();

        return converter;
    }
}
