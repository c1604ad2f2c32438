namespace BRITELIX.SimpleIdentityProvider.Options;

/// <summary>
/// Texts of the sign-in, sign-out and change-password pages (section SimpleIdentityProvider:PageStrings of appsettings.json)
/// </summary>
public class PageStrings
{
    public string tabTitleSignIn { get; set; } = string.Empty;
    public string headerSignIn { get; set; } = string.Empty;
    public string tabTitleSignOut { get; set; } = string.Empty;
    public string headerSignOut { get; set; } = string.Empty;
    public string tabTitleChangePassword { get; set; } = string.Empty;
    public string headerChangePassword { get; set; } = string.Empty;
    public string invalidCredentials1 { get; set; } = string.Empty;
    public string invalidCredentials2 { get; set; } = string.Empty;
    public string password1 { get; set; } = string.Empty;
    public string password2 { get; set; } = string.Empty;
    public string passwordIsRequired1 { get; set; } = string.Empty;
    public string passwordIsRequired2 { get; set; } = string.Empty;
    public string passwordPlaceholder1 { get; set; } = string.Empty;
    public string passwordPlaceholder2 { get; set; } = string.Empty;
    public string year { get; set; } = string.Empty;
}
