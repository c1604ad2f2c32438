namespace BRITELIX.SimpleIdentityProvider.Options;

/// <summary>
/// Section SimpleIdentityProvider:IdpSettings of appsettings.json
/// </summary>
public class IdpSettings
{
    /// <summary>
    /// Path under which the identity provider serves its endpoints and pages, e.g. "auth"
    /// </summary>
    public string AuthPath { get; set; } = string.Empty;

    public string Issuer { get; set; } = string.Empty;

    /// <summary>
    /// Comma separated redirect and post logout redirect urls of the client application
    /// </summary>
    public string CallbackUrls { get; set; } = string.Empty;

    /// <summary>
    /// Comma separated scopes of the resource server
    /// </summary>
    public string ResourceServerScopes { get; set; } = string.Empty;

    public string ClientId { get; set; } = string.Empty;

    public string ClientSecret { get; set; } = string.Empty;

    public string ResourceServerId { get; set; } = string.Empty;

    /// <summary>
    /// Whether a standard user has to give the standard user password to sign in
    /// </summary>
    public bool StandardUserPasswordRequired { get; set; }

    /// <summary>
    /// "true" to ask the user to confirm the logout
    /// </summary>
    public string UseLogoutConfirmation { get; set; } = string.Empty;

    public string AdministratorUserName { get; set; } = string.Empty;

    /// <summary>
    /// Password hash of the administrator as long as the administrator did not change the password
    /// </summary>
    public string DefaultAdministratorUserPassword { get; set; } = string.Empty;

    /// <summary>
    /// Password hash of the standard users
    /// </summary>
    public string DefaultStandardUserPassword { get; set; } = string.Empty;
}
