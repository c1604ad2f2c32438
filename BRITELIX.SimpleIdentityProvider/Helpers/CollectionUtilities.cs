using Microsoft.Extensions.Primitives;

namespace BRITELIX.SimpleIdentityProvider.Helpers;

public static class CollectionUtilities
{
    public static bool IsNullOrEmpty(StringValues values)
    {
        return StringValues.IsNullOrEmpty(values);
    }

    public static bool IsNullOrEmpty(string? value)
    {
        return string.IsNullOrEmpty(value);
    }
}
