namespace BRITELIX.SimpleIdentityProvider.Options;

/// <summary>
/// Current language of the application, kept in configuration/language.json
/// </summary>
public class LanguageSettings
{
    public string? currentLanguage { get; set; }
}
