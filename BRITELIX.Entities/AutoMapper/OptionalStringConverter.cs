/*
 * Maps an optional string and keeps the destination when the value is absent or null, so a present
 * null never clears an existing string.
 */
using AutoMapper;

namespace BRITELIX.Entities.AutoMapper;

public class OptionalStringConverter : ITypeConverter<PartialType<string?>, string?>
{
    public string? Convert(PartialType<string?> source, string? destination, ResolutionContext context)
    {
        if (!source.IsPresent || source.Value == null)
        {
            return destination;
        }

        return source.Value;
    }
}
