using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using BRITELIX.ErrorLogger;
using BRITELIX.SimpleIdentityProvider.Options;
using BRITELIX.SimpleIdentityProvider.Server;

namespace BRITELIX.SimpleIdentityProviderHost.Configuration;

/// <summary>
/// Configuration of the IdP software from appsettings.json
/// </summary>
class IdpConfiguration
{
    /// <summary>
    /// Contains the IdP settings from the appsettings.json file
    /// </summary>
    public SimpleIdentityProviderOptions Options { get; private set; }

    private static readonly ILoggingProvider _logger = LoggingProvider.Instance;

    /// <summary>
    /// Initializes and returns the implicit application options object containing the user registrations.
    /// </summary>
    /// <param name="configurationManager"></param>
    public IdpConfiguration(ConfigurationManager configurationManager)
    {
        // Must be set before GetSimpleIdentityProviderOptions runs, because that method reads
        // every value through this field.
        _configurationManager = configurationManager;

        Options = new SimpleIdentityProviderOptions();
        GetSimpleIdentityProviderOptions(Options);
    }

    /// <summary>
    /// Holds a reference to the Configuration
    /// </summary>
    private ConfigurationManager _configurationManager { get; set; }

    /// <summary>
    /// Returns the IdP settings read from the configuration file.
    /// </summary>
    /// <param name="options"></param>
    /// <exception cref="Exception"></exception>
    public void GetSimpleIdentityProviderOptions(SimpleIdentityProviderOptions options)
    {
        // A missing connection string throws here, so the host stops at startup instead of failing
        // on the first database access.
        options.ConnectionString = _configurationManager["ConnectionStrings:DefaultConnection"]
            ?? throw new Exception($"missing ConnectionStrings:DefaultConnection configuration");

        // Bind only sets the properties found in the section, so any key left out keeps the
        // default of this fresh object.
        options.IdpSettings = new();

        // Bind the configuration section to your strongly typed IdpSettings object
        _configurationManager.GetSection("SimpleIdentityProvider:IdpSettings").Bind(options.IdpSettings);

        if (!string.IsNullOrEmpty(options.IdpSettings.DefaultStandardUserPassword))
        {
            // A value starting with "sha$" is already a hash; Substring(4) drops those four
            // characters, so "sha$XYZ" leaves "XYZ".
            if (options.IdpSettings.DefaultStandardUserPassword.StartsWith("sha$"))
            {
                // the standard user password is prefixed with sha$, remove the sha$ prefix. 

                options.IdpSettings.DefaultStandardUserPassword = options.IdpSettings.DefaultStandardUserPassword.Substring(4);
            }
            else
            {
                // calculate the hash of the password and log the value, the value can be used later in the appsettings.json file

                PasswordHasher<IdentityUser> passwordHasher = new(null);
                // A plain password is replaced by its hash, and the log line prints the value with
                // the "sha$" prefix ready to paste back into the settings.
                var hash = passwordHasher.HashPassword(new IdentityUser(), options.IdpSettings.DefaultStandardUserPassword);

                _logger.LogWithCallerDetails($"Instead of DefaultStandardUserPassword  use the hash=sha${hash}", Serilog.Events.LogEventLevel.Information);

                options.IdpSettings.DefaultStandardUserPassword = hash;
            }
        }

        if (!string.IsNullOrEmpty(options.IdpSettings.DefaultAdministratorUserPassword))
        {
            if (options.IdpSettings.DefaultAdministratorUserPassword.StartsWith("sha$"))
            {
                // the administrator password is prefixed with sha$, remove the sha$ prefix. 

                options.IdpSettings.DefaultAdministratorUserPassword = options.IdpSettings.DefaultAdministratorUserPassword.Substring(4);
            }
            else
            {
                PasswordHasher<IdentityUser> passwordHasher = new(null);
                var hash = passwordHasher.HashPassword(new IdentityUser(), options.IdpSettings.DefaultAdministratorUserPassword);

                _logger.LogWithCallerDetails($"WARNING: instead of DefaultAdministratorUserPassword  use the hash=sha${hash}", Serilog.Events.LogEventLevel.Information);

                options.IdpSettings.DefaultAdministratorUserPassword = hash;
            }
        }

        // FromBase64String throws a FormatException when the configured key is not valid Base64.
        var encryptionBytes = Convert.FromBase64String(_configurationManager["SimpleIdentityProvider:IdpSettings:EncryptionKey:SYM"]
            ?? throw new Exception($"missing SimpleIdentityProvider:EncryptionKey:SYM configuration"));

        options.EncryptionKey = new SymmetricSecurityKey(encryptionBytes)
            ?? throw new Exception($"missing encryption key");

        // The file is looked up next to the application binaries, not in the current working
        // directory.
        var jwksPath = Path.Combine(AppContext.BaseDirectory, "jwks-bodhi.json");

        if (!File.Exists(jwksPath))
            throw new Exception($"missing {jwksPath} file");

        var text = File.ReadAllText(jwksPath);

        // Only the first signing key of the set is used; an empty set throws.
        options.SigningKey = new JsonWebKeySet(text).GetSigningKeys()?.FirstOrDefault()
            ?? throw new Exception($"missing signing key");

        options.PageStrings = new();

        // Bind the configuration section to your strongly typed PageStrings object
        _configurationManager.GetSection("SimpleIdentityProvider:PageStrings").Bind(options.PageStrings);

        // Set after Bind, so it always overrides any configured year; it uses the local clock at
        // startup.
        options.PageStrings.year = $"{DateTime.Now.Year}";

        // Falls back to empty settings so LanguageSettings is never null.
        options.LanguageSettings = LanguageExtensions.ReadFromJson() ?? new();

    }
}
