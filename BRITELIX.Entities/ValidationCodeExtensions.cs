/*
 * Maps ValidationCode values to short string codes, and any value without a case maps to an empty
 * string.
 */
namespace BRITELIX.Entities;

public static class ValidationCodeExtensions
{
    public static string GetCode(this EnumTypes.ValidationCode code)
    {
        // ILLEGAL and INVALID use their lowercased member names, so renaming those members changes
        // their codes; the other cases return fixed strings.
        return code switch
        {
            EnumTypes.ValidationCode.ILLEGAL => nameof(EnumTypes.ValidationCode.ILLEGAL).ToLower(),
            EnumTypes.ValidationCode.INVALID => nameof(EnumTypes.ValidationCode.INVALID).ToLower(),
            EnumTypes.ValidationCode.MANDATORY => "required",
            EnumTypes.ValidationCode.MAX_LENGTH => "max-length",
            EnumTypes.ValidationCode.RANGE_ERROR => "index-out-of-bounds",
            _ => string.Empty
        };
    }
}
