/*
 * Stateless helpers for measurement data and exports: they correct raw readings by operation type,
 * format numbers and comma-separated values, and convert well names, column letters and dates.
 * They also decide whether a basic calculation rests only on user-defined values, flatten kinetic
 * operations and build export file names.
 */
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Extensions;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace BRITELIX.Entities.HelperClasses;

public static class HelperFunctions
{
    public static readonly HashSet<EnumTypes.MeasurementType> DualFIMeasurements =
    [
        EnumTypes.MeasurementType.DUAL_EXCITATION_SEQUENTIAL,
        EnumTypes.MeasurementType.DUAL_EXCITATION_SIMULTANEOUS,
        EnumTypes.MeasurementType.DUAL_EMISSION_SEQUENTIAL,
        EnumTypes.MeasurementType.DUAL_EMISSION_SIMULTANEOUS,
        EnumTypes.MeasurementType.DUAL_ALL_SEQUENTIAL,
        EnumTypes.MeasurementType.DUAL_ALL_SIMULTANEOUS,
    ];

    /// <summary>
    /// Scales to a path length of 10: raw 0.5 at pathlength 5 gives 0.5 × 10 / 5 = 1.0, rounded to
    /// 15 decimals. A null, zero or negative path length leaves the value unchanged, and a null
    /// reading stays null.
    /// </summary>
    private static double? GetPathLengthCorrectedValue(double? rawValue, double? pathlength)
    {
        if (rawValue != null)
        {
            if (pathlength != null && pathlength >0)
            {
                double finalScale = 10.0 / pathlength.Value;

                return Math.Round(rawValue.Value * finalScale, 15);
            }
            return rawValue;
        }

        return null;
    }

    /// <summary>
    /// Without an operation, or when the attributes are of any other type, including null, the raw
    /// value comes back unchanged.
    /// </summary>
    public static double? GetCorrectedMeasurementResult(
            double rawValue,
            double? pathlength,
            OperationDto? operation)
    {
        if (operation == null)
            return rawValue;

        switch (operation.Attributes.Value)
        {
            case AbsorbanceMonochromatorDto:
                // Clamping comes before scaling, so raw 6 becomes NaN and stays NaN, and raw -0.2
                // becomes 0.
                return GetPathLengthCorrectedValue(ClampAbsorbance(rawValue), pathlength);

            case LuminescenceDto lum:
                // Normalizes to 1000 time units: raw 500 over a MeasurementTime of 250 gives 2000;
                // a missing time falls back to 1000 and leaves the value unchanged.
                double duration = lum?.MeasurementTime.Value ?? 1000;
                return 1000.0 * rawValue / duration;

            default:
                return rawValue;
        }
    }

    /// <summary>
    /// For comma-separated output: a string whose trimmed form starts and ends with a quote
    /// character, single or double, comes back untouched; one containing a comma is wrapped in
    /// double quotes; anything else uses ToString, and null gives an empty string.
    /// </summary>
    public static string FormatValue(object value)
    {
        if (value is string stringValue)
        {
            string trimmed= stringValue.Trim();
            var isEnclosedInQuotes = Regex.IsMatch(trimmed, @"^['""].*?['""]$");

            if (isEnclosedInQuotes)
            {
                return stringValue;
            }
            else if (stringValue.Contains(","))
            {
                return $"\"{stringValue}\"";
            }
        }
        return value?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// The index is zero-based: 0 gives A, 25 gives Z, 26 gives AA and 51 gives AZ; only one letter
    /// follows the A prefix.
    /// </summary>
    public static string GetLetter(int number)
    {
        return (number) switch
        {
            < 26 => ((char)('A' + number)).ToString(),
            _ => $"A{(char)('A' + number - 26)}"
        };
    }

    /// <summary>
    /// B12 gives (12, 2): the first character is read as a one-based row letter, and the rest must
    /// parse as an int.
    /// </summary>
    public static (int number, int symbol) GetWellCoordinates(string wellId)
    {
        char firstChar = wellId[0];
        int number = int.Parse(wellId[1..]);
        int symbol = firstChar - 'A' + 1;

        return (number, symbol);
    }

    /// <summary>
    /// True only for a Basic calculation whose X and Y operands are both user-defined, either
    /// directly or through referenced calculations that pass this same test; a null calculation or
    /// screen gives false.
    /// </summary>
    public static bool IsUserDefinedCalculation(CalculationDto calculation, ScreenDto screen)
    {
        if (calculation != null
            && screen != null
            && calculation.Type.Value == EnumTypes.CalculationType.Basic)
        {
            var basicArithmetic = calculation.Attributes.Value as BasicArithmeticDto;
            var operationX = basicArithmetic?.OperationX.Value;
            var operationY = basicArithmetic?.OperationY.Value;

            return IsUserDefinedSource(screen, operationX)
                && IsUserDefinedSource(screen, operationY);
        }
        return false;
    }

    /// <summary>
    /// A source is either the USER_DEFINED_VALUE member string or a reference type||ordinal, where
    /// type is a CalculationType member string; the reference is looked up in the protocol's
    /// evaluation sequence and checked again, and no match gives false.
    /// </summary>
    static bool IsUserDefinedSource(ScreenDto screen, string? source)
    {
        if (source == EnumTypes.CalculationDataSource.USER_DEFINED_VALUE.ToEnumMemberAttrValue())
        {
            return true;
        }
        else
        {
            var parts = source?.Split("||");

            if (parts != null && parts.Length > 1)
            {
                var calcType = parts[0].ToEnumValue<EnumTypes.CalculationType>();
                var ordinal = parts[1];

                var referencedCalc = screen.Protocol
                    ?.EvaluationSequenceDtos.Value
                    ?.Find(e => e.Type.Value == calcType && e.Ordinal.Value == Convert.ToInt32(ordinal));

                return IsUserDefinedCalculation(referencedCalc!, screen!);
            }
        }

        return false;
    }

    /// <summary>
    /// Any offset in the text is kept, so 10:00 at +02:00 becomes 08:00 UTC; null or empty text
    /// gives null, and unparsable text throws.
    /// </summary>
    public static DateTime? ConvertToUtcDate(string date)
    {
        if (string.IsNullOrEmpty(date))
        {
            return null;
        }

        return DateTimeOffset.Parse(date).UtcDateTime;
    }

    /// <summary>
    /// The Z is literal text and no conversion happens, so only a UTC input yields a true UTC
    /// string; fractional seconds are dropped.
    /// </summary>
    public static string ConvertToISO(DateTime? date)
    {
        if (date == null)
        {
            return string.Empty;
        }

        return date.Value.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Unparsable text or a missing zone id gives an empty string; an unknown zone id makes
    /// FindSystemTimeZoneById throw.
    /// </summary>
    public static string ConvertToLocalTime(string dateTime, string timeZoneId, string format = "yyyy-MM-dd HH:mm:ss")
    {
        if (DateTime.TryParse(dateTime, out _) && !string.IsNullOrEmpty(timeZoneId))
        {
            var utcDate = ConvertToUtcDate(dateTime);

            if (utcDate.HasValue)
            {
                var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                var localTime = TimeZoneInfo.ConvertTimeFromUtc(utcDate.Value, timeZoneInfo);

                return localTime.ToString(format, CultureInfo.InvariantCulture);
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Replaces each kinetic operation in place with its children, one level deep: [A, K(B, C), D]
    /// becomes [A, B, C, D]. This happens only when the operation has a child list and KineticDto
    /// attributes.
    /// </summary>
    public static List<OperationDto> GetFlattenedMeasurements(this List<OperationDto>? measurementSequence)
    {
        if (measurementSequence == null || measurementSequence.Count == 0)
        {
            return [];
        }

        return measurementSequence
            .SelectMany<OperationDto, OperationDto>(operation =>
            {
                var operationType = operation.Type.Value;

                bool isKinetic = operationType switch
                {
                    EnumTypes.OperationType.PLATE_KINETIC or EnumTypes.OperationType.WELL_KINETIC => true,
                    _ => false
                };

                if (isKinetic && operation.Children.Value != null)
                {
                    if (operation.Attributes.Value is KineticDto) 
                    {
                        return operation.Children.Value;
                    }
                }

                return Enumerable.Repeat(operation, 1);
            })
            .ToList();
    }

    /// <summary>
    /// Joins, with underscores, one part per parameter in the given order and then the default
    /// name, dropping blank parts: ProtocolName and DeviceId, with protocol P1, device D7 and
    /// default results, give P1_D7_results.
    /// </summary>
    public static string GenerateFileNameForExport(string? defaultName, EnumTypes.FileParameters[]? fileNameParameters, ScreenDto screen, string timeZone)
    {
        if (defaultName is null || fileNameParameters is null || screen is null)
        {
            return defaultName ?? string.Empty;
        }

        // Dates are shown in the given zone, with the invariant month abbreviation upper-cased,
        // such as JAN; an unparsable StartedAt yields an empty part, which is dropped.
        string? buildBeginningOfFileName(EnumTypes.FileParameters parameter) => parameter switch
        {
            EnumTypes.FileParameters.ProtocolName
                => screen.Protocol?.Name.Value,
            EnumTypes.FileParameters.RunDate
                => ConvertToLocalTime(screen.StartedAt!, timeZone, "yyyyMMMdd_HHmmss").ToUpper(),
            EnumTypes.FileParameters.Timestamp
                => ConvertToLocalTime(ConvertToISO(DateTime.UtcNow), timeZone, "yyyyMMMdd_HHmmss").ToUpper(),
            EnumTypes.FileParameters.DeviceId
                => screen.DeviceSerialNumber,
            EnumTypes.FileParameters.username
                => screen.CreatedBy,
            _ => null
        };

        // Build the file name immediately with fileNameParameters
        var fileNameParts = fileNameParameters.Select(buildBeginningOfFileName).Append(defaultName).Where(p => !string.IsNullOrWhiteSpace(p));

        return string.Join("_", fileNameParts);
    }

    public static string FormatConcentration(double? value)
    {
        if (value == null)
            return string.Empty;

        return value.Value.ToString("0.####################");
    }

    /// <summary>
    /// Values below 0 become 0, values above 5 become NaN, and 0 through 5 inclusive pass
    /// unchanged; NaN input stays NaN.
    /// </summary>
    public static double ClampAbsorbance(double raw)
    {
        if (raw < 0)
            return 0;
        if (raw > 5)
            return double.NaN;
        return raw;
    }

    /// <summary>
    /// Values from 0 to below 1e-20 print as 0; ABS_MONO keeps at most three decimals, so 0.12345
    /// gives 0.123; FI_MONO and LUM_BYPASS round to even, so 2.5 gives 2.
    /// </summary>
    public static string FormatMeasurementResult(double? raw, EnumTypes.OperationType? measurementType)
    {
        if (raw == null)
            return string.Empty;

        var value = raw.Value;

        if (value >= 0 && value < 1e-20)
            return "0";

        switch (measurementType)
        {
            case EnumTypes.OperationType.ABS_MONO:
                return FormatWithMax3Decimals(value);

            case EnumTypes.OperationType.FI_MONO:
            case EnumTypes.OperationType.LUM_BYPASS:
                return Math.Round(value).ToString();
        }

        return value.ToString();

        string FormatWithMax3Decimals(double n) => n.ToString("0.###");
    }

    /// <summary>
    /// Whole numbers print without decimals, so 3.0 gives 3; other values keep up to 20 decimals
    /// with trailing zeros dropped.
    /// </summary>
    public static string FormatEvaluationResult(double? raw)
    {
        if (raw == null)
            return string.Empty;

        var value = raw.Value;

        if (value >= 0 && value < 1e-20)
            return "0";

        return value == Math.Truncate(value)
            ? Math.Truncate(value).ToString()
            : FormatWithMax20Decimals(value);

        string FormatWithMax20Decimals(double n) => n.ToString("0.####################");
    }

    public static bool IsDualFIMeasurement(this EnumTypes.MeasurementType? measurementType)
    {
        return measurementType != null && DualFIMeasurements.Contains(measurementType.Value);
    }
}
