/*
 * Converts an optional string to a UTC DateTime. Absent or null input keeps the existing
 * destination; otherwise the text is parsed as a date-time offset, and malformed text throws.
 */
using AutoMapper;

namespace BRITELIX.Entities.AutoMapper
{
    public class OptionStringtoDateConverter : ITypeConverter<PartialType<string?>, DateTime?>
    {
        public DateTime? Convert(PartialType<string?> source, DateTime? destination, ResolutionContext context)
        {
            if (!source.IsPresent || source.Value == null)
            {
                return destination;
            }

            return DateTimeOffset.Parse(source.Value).UtcDateTime;
        }
    }
}
