using Microsoft.AspNetCore.Identity;

namespace BRITELIX.SimpleIdentityProvider.Helpers;

/// <summary>
/// Authentication schemes of the embedded identity provider
/// </summary>
public static class SimpleIdentityProviderSchemas
{
    /// <summary>
    /// Cookie (bodhi-simpleidp) that identifies the user agent between the interactions
    /// </summary>
    public const string CookieAuthenticationScheme = "bodhi-simpleidp";

    /// <summary>
    /// Session of the signed in user (cookie bodhi-simpleidp-session), written by the SignInManager
    /// </summary>
    public static readonly string AppSession = IdentityConstants.ApplicationScheme;
}
