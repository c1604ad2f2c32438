using System.Globalization;
using BRITELIX.Entities.Dtos.Resources;

namespace BRITELIX.Entities.Dtos.Validators;

/// <summary>
/// Builds validation messages from the ValidationErrorMessage texts.
/// </summary>
public static class ValidationExtension
{
    /// <summary>Formats a message text that has {0}, {1}, … placeholders.</summary>
    public static string GenerateErrorMessage(string message, params object[] args)
        => string.Format(CultureInfo.CurrentCulture, message, args);

    /// <summary>"{field} is required."</summary>
    public static string GenerateMandatoryValidationMessage(string field)
        => $"{field} {ValidationErrorMessage.IS_REQUIRED.ToLower(CultureInfo.CurrentCulture)}";
}
