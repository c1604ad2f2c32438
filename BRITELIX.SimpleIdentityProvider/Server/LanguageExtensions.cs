/*
 * Keeps the current UI language in a process-wide settings object and persists it to
 * configuration/language.json under the application base directory. Reading and writing never
 * throw: any failure falls back to defaults or is silently dropped. The GET and POST endpoints
 * under the language group read and change the in-memory LanguageSettings on the injected
 * SimpleIdentityProviderOptions. The POST endpoint also writes the new value to disk so
 * ReadFromJson can restore it at the next start.
 */
using System.Text.Json;
using BRITELIX.SimpleIdentityProvider.Options;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace BRITELIX.SimpleIdentityProvider.Server;

public static class LanguageExtensions
{
    private static readonly string _configurationDirectory = Path.Combine(AppContext.BaseDirectory, "configuration");
    private static readonly string _languageFilePath = Path.Combine(_configurationDirectory, "language.json");

    /// <summary>
    /// A missing file, blank content, JSON that deserializes to null, and any I/O or parse
    /// exception all yield a fresh default LanguageSettings, so callers always get a non-null
    /// object.
    /// </summary>
    public static LanguageSettings ReadFromJson()
    {
        try
        {
            if (!File.Exists(_languageFilePath))
            {
                return new LanguageSettings();
            }

            string json = File.ReadAllText(_languageFilePath);
            if (string.IsNullOrWhiteSpace(json))
            {
                return new LanguageSettings();
            }

            var settings = JsonSerializer.Deserialize<LanguageSettings>(json);
            return settings ?? new LanguageSettings();
        }
        catch (Exception)
        {
            return new LanguageSettings();
        }
    }

    /// <summary>
    /// Overwrites the whole file with indented JSON. It returns false instead of throwing on null
    /// input or on any directory or write failure.
    /// </summary>
    private static bool SaveToJson(this LanguageSettings settings)
    {
        try
        {
            if (settings == null)
            {
                return false;
            }

            if (!Directory.Exists(_configurationDirectory))
            {
                Directory.CreateDirectory(_configurationDirectory);
            }

            string json = JsonSerializer.Serialize(settings, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            File.WriteAllText(_languageFilePath, json);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The file is rewritten from a new LanguageSettings that has only currentLanguage set, so
    /// whatever the file held before is replaced. SaveToJson's false result and any exception are
    /// both ignored.
    /// </summary>
    private static void SaveCurrentLanguage(string language)
    {
        try
        {
            if (!Directory.Exists(_configurationDirectory))
            {
                Directory.CreateDirectory(_configurationDirectory);
            }
            SaveToJson(new LanguageSettings()
            {
                currentLanguage = language
            });
        }
        catch (Exception)
        {
        }
    }

    public static IEndpointRouteBuilder UseLanguageRouting(this IEndpointRouteBuilder app)
    {
        var group = app.MapGroup("language");

        group.MapMethods("", new[]
        {
            HttpMethods.Get
        }, (SimpleIdentityProviderOptions simpleidpOptions) =>
        {
            // Falls back to "en" when the options or their LanguageSettings are null or no
            // language has been set.
            return Results.Ok(simpleidpOptions?.LanguageSettings?.currentLanguage ?? "en");
        });

        group.MapMethods("", new[]
        {
            HttpMethods.Post
        }, (string lang, SimpleIdentityProviderOptions simpleidpOptions) =>
        {
            if (string.IsNullOrWhiteSpace(lang))
            {
                return Results.BadRequest(new { error = "Language parameter is required" });
            }

            // Only the length is checked, not the content. For example, "EN-us" passes with five
            // characters and is stored as "en-us", while "e" or "en-GB-x" is rejected.
            if (lang.Length < 2 || lang.Length > 5)
            {
                return Results.BadRequest(new { error = "Language code must be between 2 and 5 characters" });
            }

            var newLanguage = lang.ToLowerInvariant();
            // The change takes effect immediately for later GET requests because the options
            // instance is shared. The disk write that follows only matters after a restart.
            simpleidpOptions.LanguageSettings!.currentLanguage = newLanguage;
            SaveCurrentLanguage(newLanguage);
            return Results.Ok(new { message = "Language set to " + newLanguage, language = newLanguage });
        });

        return app;
    }
}
