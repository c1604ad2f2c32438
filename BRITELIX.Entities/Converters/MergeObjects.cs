/*
 * Flattens the public properties of two objects into one JsonObject with camelCase keys,
 * serializing each property value on its own with shared options. The second object's properties
 * overwrite same-named keys from the first, so {A=1,B=2} then {B=3} gives {"a":1,"b":3}.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Converters;

public class MergeObjects
{
    public static JsonObject MergeTwoObjects<T1, T2>(T1 obj1, T2 obj2, bool ignoreNulls = true)
    {
        var options = JsonSerializationOptions.SerializationOptions();
        options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
        // This only affects members nested inside each serialized value. A top-level null property
        // is still stored as a key holding null.
        options.DefaultIgnoreCondition = ignoreNulls
                ? JsonIgnoreCondition.WhenWritingNull
                : JsonIgnoreCondition.Never;

        var result = new JsonObject();

        if(obj1 is not null) MergeObjectProperties(result, obj1, options);
        if(obj2 is not null) MergeObjectProperties(result, obj2, options);

        return result;
    }

    private static void MergeObjectProperties(JsonObject result, object obj, JsonSerializerOptions options)
    {
        foreach (var prop in obj.GetType().GetProperties())
        {
            var propertyName = JsonNamingPolicy.CamelCase.ConvertName(prop.Name);
            var propertyValue = prop.GetValue(obj);
            
            result[propertyName] = JsonSerializer.SerializeToNode(propertyValue, options);
        }
    }
}
