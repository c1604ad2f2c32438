/*
 * Converts enum values to and from the strings in their EnumMemberAttribute by reflection.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace BRITELIX.Entities.Extensions;

public static class EnumExtensions
{
    public static string ToEnumMemberAttrValue(this Enum @enum)
    {
        // Looks the member up by its ToString name; a value with no single named member, such as
        // an undefined number, finds nothing and falls back to ToString.
        var attr = @enum.GetType().GetMember(@enum.ToString())
                        .FirstOrDefault()
                       ?.GetCustomAttributes(false)
                        .OfType<EnumMemberAttribute>()
                        .FirstOrDefault();

        return attr == null ? @enum.ToString() : attr.Value;
    }

    public static TEnum? ToEnumValue<TEnum>(this string enumMemberValue)
        where TEnum : struct
    {
        // This also returns the instance field value__, which has no EnumMemberAttribute and is
        // skipped; only attributed members can match, case-sensitively, and otherwise null is
        // returned.
        var fields = typeof(TEnum).GetFields();

        foreach (var field in fields)
        {
            var enumMemberAttribute = field.GetCustomAttribute<EnumMemberAttribute>();

            // Check if the EnumMemberAttribute value matches the input value
            if (enumMemberAttribute != null && enumMemberAttribute.Value == enumMemberValue)
            {
                object? enumValue = field.GetValue(null);

                if (enumValue != null)
                {
                    return (TEnum)enumValue;
                }
            }
        }
        return null;
    }
}
