/*
 * Maps an optional nullable DateTime and keeps the destination when the value is absent, while a
 * present null is copied through and clears it.
 */
using AutoMapper;

namespace BRITELIX.Entities.AutoMapper;

public class OptionalDateTimeConverter : ITypeConverter<PartialType<DateTime?>, DateTime?>
{
    public DateTime? Convert(PartialType<DateTime?> source, DateTime? destination, ResolutionContext context)
    {
        if (!source.IsPresent)
        {
            return destination;
        }

        return source.Value;
    }
}
