/*
 * Configures an Entity Framework Core property of a class type to be stored as a JSON string using
 * the shared serializer options, optionally camel-cased. A value comparer is also set, so that
 * change tracking compares values by their JSON content.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace BRITELIX.Entities.Converters;

public static class ValueConversionExtensions
{
    /// <summary>
    /// The converter reads a JSON null back as a new T, so the property never loads as null.
    /// </summary>
    public static PropertyBuilder<T> HasJsonConversion<T>(
        this PropertyBuilder<T> propertyBuilder, bool isCamelCase = false)
        where T : class, new()
    {
        var serializationSettings = JsonSerializationOptions.SerializationOptions(isCamelCase);
    
        // Create converter
        var converter = new ValueConverter<T, string>(
            v => JsonSerializer.Serialize(v, serializationSettings),
            v => JsonSerializer.Deserialize<T>(v, serializationSettings) ?? new T());
        
        {
            // Equality and hash code both come from the serialized JSON, so separate instances
            // with equal content count as equal. The snapshot is a deep copy made by a JSON round
            // trip, so in-place edits to the tracked object show up as changes.
            var comparer = new ValueComparer<T>(
                (l, r) => JsonSerializer.Serialize(l, serializationSettings) ==
                          JsonSerializer.Serialize(r, serializationSettings),
                v => v == null
                    ? 0
                    : JsonSerializer.Serialize(v, serializationSettings).GetHashCode(),
                v => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(v, serializationSettings),
                         serializationSettings) ??
                     new T()
            );
        
            propertyBuilder.Metadata.SetValueComparer(comparer);
        }

        propertyBuilder.HasConversion(converter);
        propertyBuilder.Metadata.SetValueConverter(converter);
        
        return propertyBuilder;
    }
}
