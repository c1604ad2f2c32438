using Microsoft.IdentityModel.Tokens;

namespace BRITELIX.SimpleIdentityProvider.Options;

/// <summary>
/// Settings of the embedded identity provider, read from appsettings.json by the host
/// </summary>
public class SimpleIdentityProviderOptions
{
    public string ConnectionString { get; set; } = string.Empty;

    public IdpSettings IdpSettings { get; set; } = new();

    /// <summary>
    /// Symmetric key (SimpleIdentityProvider:IdpSettings:EncryptionKey:SYM) that encrypts the tokens
    /// </summary>
    public SecurityKey EncryptionKey { get; set; }

    /// <summary>
    /// Key (jwks-bodhi.json) that signs the tokens
    /// </summary>
    public SecurityKey SigningKey { get; set; }

    public PageStrings PageStrings { get; set; } = new();

    public LanguageSettings? LanguageSettings { get; set; } = new();
}
