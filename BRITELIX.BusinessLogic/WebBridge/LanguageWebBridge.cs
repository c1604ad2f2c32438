/*
 * Reads and changes the interface language through an HTTP endpoint on the identity provider, and
 * keeps the last known value in a static field. The constructor seeds that field from the
 * DefaultLanguage setting. It also builds a base address from Auth:IdentityProviderUrl, keeping
 * only the scheme, host and port. GetLanguage sends a GET to the language path on that base and
 * falls back to the cached value whenever the server's answer can't be used. SetLanguage checks
 * the code, POSTs it as a query parameter and updates the cache only after a success status. Both
 * methods return a Failure error when the base address is empty.
 */
using ErrorOr;
using Microsoft.Extensions.Configuration;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities.Common;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.ErrorLogger;
using System.Net.Http;
using System.Text.Json;

namespace BRITELIX.BusinessLogic.WebBridge
{
    public class LanguageWebBridge : ILanguageWebBridge
    {
        private readonly IConfiguration _configuration;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Empty when the identity provider setting is missing or can't be parsed; each public
        /// method checks for this before it builds a request URL.
        /// </summary>
        private readonly string _baseUrl;
        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
        /// <summary>
        /// Static, so one value is shared by every instance and every caller. Constructing any
        /// instance resets it to the DefaultLanguage setting, and both public methods overwrite it
        /// with what the server says.
        /// </summary>
        private static string _currentLanguage = "en"; // Private static field with default value

        public LanguageWebBridge(IConfiguration configuration, HttpClient httpClient)
        {
            _configuration = configuration;
            _httpClient = httpClient;
            _currentLanguage = _configuration["DefaultLanguage"] ?? "en";
            var identityProviderUrl = _configuration["Auth:IdentityProviderUrl"];
            // The base is computed once here, so later configuration changes are not seen by this
            // instance.
            _baseUrl = GetBaseUrl(identityProviderUrl);
        }

        /// <summary>
        /// Returns the server's language when it can be read and the cached one otherwise. Network
        /// errors, timeouts and cancellation are all caught below, so the caller gets the cached
        /// value instead of an exception.
        /// </summary>
        public async Task<ErrorOr<string>> GetLanguage(CancellationToken cancellationToken)
        {
            // Validate base URL configuration
            if (string.IsNullOrWhiteSpace(_baseUrl))
            {
                var errorMessage = "Base URL is not configured. Cannot retrieve language from identity provider.";
                _logger.LogWithCallerDetails(errorMessage, Serilog.Events.LogEventLevel.Error);
                return Errors.Common.Failure(
                    BRITELIX.Entities.Dtos.Resources.ValidationErrorMessage.INVALID_DATA,
                    ValidationErrorMessage.INVALID_DATA
                );
            }

            try
            {
                var languageUrl = $"{_baseUrl}/language";
                var response = await _httpClient.GetAsync(languageUrl, cancellationToken);
                
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync(cancellationToken);
                    if (!string.IsNullOrWhiteSpace(jsonResponse))
                    {
                        try
                        {
                            // Expected format: {"language":"de"} or {"language":"en"}
                            var languageData = JsonSerializer.Deserialize<JsonElement>(jsonResponse);
                            // A body that is valid JSON but not an object, such as the quoted
                            // string "de", makes TryGetProperty throw, and the catch below takes
                            // over: trimming whitespace and quotes gives de. An object with no
                            // language property, or a null one, leaves the cached value unchanged.
                            if (languageData.TryGetProperty("language", out var languageProperty))
                            {
                                _currentLanguage = languageProperty.GetString() ?? _currentLanguage;
                            }
                        }
                        catch
                        {
                            // If JSON parsing fails, treat as plain text
                            _currentLanguage = jsonResponse.Trim().Trim('"');
                        }
                    }
                }
                else
                {
                    // A failing status gives no error result; the method still returns the cached
                    // value after this warning.
                    _logger.LogWithCallerDetails($"Failed to get language from {languageUrl}. Status: {response.StatusCode}. Using cached value: {_currentLanguage}", Serilog.Events.LogEventLevel.Warning);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails($"Error getting language from identity provider: {ex.Message}", Serilog.Events.LogEventLevel.Error, ex);
            }

            return _currentLanguage;
        }

        /// <summary>
        /// Returns true only after the server accepts the new code. The input checks run before the
        /// base address check, so an empty code gives a Validation error even when no base address
        /// is configured.
        /// </summary>
        public async Task<ErrorOr<bool>> SetLanguage(string lang, CancellationToken cancellationToken)
        {
            try
            {
                // Validate input parameters
                if (string.IsNullOrWhiteSpace(lang))
                {
                    return Errors.Common.Validation(
                        BRITELIX.Entities.Dtos.Resources.ValidationErrorMessage.INVALID_DATA,
                        ValidationErrorMessage.INVALID_DATA
                    );
                }

                // Allows 2 to 5 characters inclusive: de or en-us pass, while e or english are
                // rejected. The characters themselves are not checked here.
                if (lang.Length < 2 || lang.Length > 5)
                {
                    return Errors.Common.Validation(
                        BRITELIX.Entities.Dtos.Resources.ValidationErrorMessage.INVALID_DATA,
                        ValidationErrorMessage.INVALID_DATA
                    );
                }

                // Validate base URL configuration
                if (string.IsNullOrWhiteSpace(_baseUrl))
                {
                    var errorMessage = "Base URL is not configured. Cannot set language on identity provider.";
                    _logger.LogWithCallerDetails(errorMessage, Serilog.Events.LogEventLevel.Error);
                    return Errors.Common.Failure(
                        BRITELIX.Entities.Dtos.Resources.ValidationErrorMessage.INVALID_DATA,
                        ValidationErrorMessage.INVALID_DATA
                    );
                }

                // The lowercased code is both sent and cached, so EN-US is stored as en-us.
                // Escaping keeps characters such as & or = from breaking the query string.
                var normalizedLang = lang.ToLowerInvariant();
                var languageUrl = $"{_baseUrl}/language?lang={Uri.EscapeDataString(normalizedLang)}";
                
                // The code travels only in the query string, so no request body is sent.
                var response = await _httpClient.PostAsync(languageUrl, null, cancellationToken);
                
                if (response.IsSuccessStatusCode)
                {
                    _currentLanguage = normalizedLang;
                    _logger.LogWithCallerDetails($"Successfully set language to: {normalizedLang}", Serilog.Events.LogEventLevel.Information);
                    return true;
                }
                else
                {
                    var errorMessage = $"Failed to set language. Status: {response.StatusCode}";

                    // Try to read response content for more details
                    try
                    {
                        // The body is only added to the log message. The caller gets the generic
                        // 500 error whatever the body says, and a failed read just leaves the
                        // message shorter.
                        var content = await response.Content.ReadAsStringAsync(cancellationToken);
                        if (!string.IsNullOrWhiteSpace(content))
                        {
                            errorMessage += $". Response: {content}";
                        }
                    }
                    catch
                    {
                        // Ignore if we can't read the content
                    }

                    _logger.LogWithCallerDetails(errorMessage, Serilog.Events.LogEventLevel.Error);
                    return Errors.Common.Failure(
                        BRITELIX.Entities.Dtos.Resources.ValidationErrorMessage.INTERNAL_SERVER_500_CODE,
                        ValidationErrorMessage.INTERNAL_SERVER_500_ERROR
                    );
                }
            }
            catch (Exception ex)
            {
                // Cancellation also lands here and becomes a Failure result instead of being
                // rethrown.
                var errorMessage = $"Error setting language to '{lang}': {ex.Message}";
                _logger.LogWithCallerDetails(errorMessage, Serilog.Events.LogEventLevel.Error, ex);
                return Errors.Common.Failure(
                    BRITELIX.Entities.Dtos.Resources.ValidationErrorMessage.INTERNAL_SERVER_500_CODE,
                    ValidationErrorMessage.INTERNAL_SERVER_500_ERROR
                );
            }
        }

        /// <summary>
        /// Keeps the scheme, host and port and drops any path, query or fragment. Uri.Port gives
        /// the scheme's default port when none is written, so an https address with no port yields
        /// a base ending in :443. A missing, relative or malformed address is logged and yields an
        /// empty string.
        /// </summary>
        private string GetBaseUrl(string identityProviderUrl)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(identityProviderUrl))
                {
                    _logger.LogWithCallerDetails("Auth:IdentityProviderUrl not configured, using default localhost", Serilog.Events.LogEventLevel.Warning);
                    return "";
                }

                var uri = new Uri(identityProviderUrl);
                return $"{uri.Scheme}://{uri.Host}:{uri.Port}";
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails($"Error parsing IdentityProviderUrl '{identityProviderUrl}': {ex.Message}", Serilog.Events.LogEventLevel.Error, ex);
                return "";
            }
        }
    }
}
