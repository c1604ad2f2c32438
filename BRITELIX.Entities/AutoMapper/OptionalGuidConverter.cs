/*
 * Maps an optional nullable Guid onto a non-nullable Guid and keeps the destination when the value
 * is absent.
 */
using AutoMapper;

namespace BRITELIX.Entities.AutoMapper;

public class OptionalGuidConverter : ITypeConverter<PartialType<Guid?>, Guid>
{
    public Guid Convert(PartialType<Guid?> source, Guid destination, ResolutionContext context)
    {
        if (source.IsPresent)
        {
            // A present but null value cannot fit in a non-nullable Guid, so it throws instead of
            // being ignored.
            if (!source.Value.HasValue)
            {
                throw new Exception("Invalid Guid");
            }
        }
        
        if (source.IsPresent)
        {
            if (source.Value.HasValue)
            {
                return source.Value.Value;
            }
        }
        
        return destination;
    }
}
