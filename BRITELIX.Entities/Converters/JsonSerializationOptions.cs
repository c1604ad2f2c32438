/*
 * Builds System.Text.Json options that match property names case-insensitively, accept numbers
 * written as strings, and map enums through snake_case member names or integers. Properties are
 * dropped from output by a rule set per property. ExcludeNulls is attached as a resolver modifier,
 * so it runs once for each type contract the resolver builds.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace BRITELIX.Entities.Converters;
public class JsonSerializationOptions
{
    public static JsonSerializerOptions SerializationOptions(bool isCamelCase = false)
    {
        return new JsonSerializerOptions
        {
            PropertyNamingPolicy = isCamelCase ? JsonNamingPolicy.CamelCase : null,
            PropertyNameCaseInsensitive = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers = { ExcludeNulls }
            },
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            Converters =
            {
                new JsonStringEnumMemberConverter(JsonNamingPolicy.SnakeCaseLower, allowIntegerValues: true),
            }
        };
    }
    
    public static void ExcludeNulls(JsonTypeInfo jsonTypeInfo)
    {
        // Only object contracts have properties to filter, so collections, dictionaries and
        // primitives are left as they are.
        if (jsonTypeInfo.Kind != JsonTypeInfoKind.Object)
        {
            return;
        }

        foreach (var property in jsonTypeInfo.Properties)
        {
            property.ShouldSerialize = (obj, value) =>
            {
                // A value whose runtime type name contains "PartialType" is written only when
                // IsPresent isn't false and its Value isn't null. Any other value is written when
                // it is non-null. A null value leaves isTargetType null, so it falls through to
                // false.
                bool? isTargetType = value?.GetType().Name.Contains("PartialType");
                if ((isTargetType ?? false) && value is not null &&
                    ((dynamic)value).IsPresent != false && ((dynamic)value).Value != null)
                {
                    return true;
                }
                
                if (!(isTargetType ?? false) && value is not null)
                {
                    return true;
                }
                return false;
            };
        }
    }
}
