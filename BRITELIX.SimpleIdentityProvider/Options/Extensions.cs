/*
 * Turns the comma-separated CallbackUrls and ResourceServerScopes settings into trimmed, non-empty
 * entries. For example, " a, ,b,a" gives a, b for callbacks, where duplicates are removed, but a,
 * b, a for scopes.
 */
using BRITELIX.SimpleIdentityProvider.Options;

public static class SimpleIdentityProviderOptionsExtensions
{
    public static IEnumerable<string> GetCallbackUrls(this IdpSettings idpSettings)
    {
        return idpSettings.CallbackUrls.Split(",")
            .Where(u => !string.IsNullOrEmpty(u))
            .Select(u => u.Trim())
            .Where(u => !string.IsNullOrEmpty(u))
            .Distinct();
    }
    public static IEnumerable<string> GetResourceServerScopes(this IdpSettings idpSettings)
    {
        return idpSettings.ResourceServerScopes.Split(",")
            .Where(s => !string.IsNullOrEmpty(s))
            .Select(s => s.Trim())
            .Where(s => !string.IsNullOrEmpty(s));
    }
}
