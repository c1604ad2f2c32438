/*
 * Extension helpers that turn operation and standard-curve data into the flat records used by
 * export, and map delimiter and statistic enums to the character or metric value they stand for.
 * GetOperationParameters reads an operation's attribute object and fills path length, wavelength
 * and scan fields according to its kind. GetStandardTableParameters flattens curve rows into
 * per-point entries, formats their numbers through a localized reader and sorts them by group and
 * well position. The methods share no state and can be called in any order.
 */
using BRITELIX.Entities.Comparators;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;
using BRITELIX.Entities.Dtos.PyReaderResponses.Statistics;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.Entities;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.BusinessLogic.Export.Utilities;

internal static class CommonExtensions
{
    /// <summary>
    /// Every branch copies id, ordinal, names, type, measurement type and mode type the same way,
    /// and always leaves Channel, Iteration and CurrentSpectrum null with IsRawAbsorbance false.
    /// The branches differ only in path length and in the wavelength and scan fields.
    /// </summary>
    public static OperationParameters GetOperationParameters(this OperationDto operation)
    {
        var attributes = operation.Attributes.Value;
        // Null when the attributes are not a measurement operation, which makes MeasurementType,
        // MeasurementModeType and the well-scan pair null through the ?. chains.
        var measurementOperation = operation.Attributes.Value as MeasurementOperationDto;
        var measurementMode = measurementOperation?.Mode.Value;

        switch (attributes)
        {
            // Absorbance carries one excitation wavelength, so channel 1 gets it with an empty
            // emission and channel 2 stays empty; a missing filter module or wavelength becomes an
            // empty string.
            case AbsorbanceMonochromatorDto absAttributes:
                var isPlCorrEnabled = absAttributes.PathLengthCorrectionEnabled.Value;
                // Path length is reported only when correction is switched on; with correction off
                // it stays null even if a length is stored.
                var pathLength = !isPlCorrEnabled ? null : absAttributes.PathLength.Value;

                return new OperationParameters(
                    operation.Id.Value,
                    operation.Ordinal.Value,
                    operation.Name.Value,
                    operation.DisplayName.Value,
                    Channel: null,
                    Iteration: null,
                    PathLength: pathLength,
                    IsRawAbsorbance: false,
                    CurrentSpectrum: null,
                    Type: operation.Type.Value,
                    MeasurementType: measurementOperation?.MeasurementType.Value,
                    MeasurementModeType: measurementMode?.Type.Value,
                    WellScanParameters: (measurementMode?.NumberOfRows.Value, measurementMode?.NumberOfColumns.Value),
                    Channel1Wavelengths: (measurementOperation.FilterModule.Value?.Excitation.Value?.CentralWavelength.Value.ToString() ?? string.Empty, string.Empty),
                    Channel2Wavelengths: (string.Empty, string.Empty),
                    WavelengthScanParameters: (absAttributes.MinimumSpectrum.Value, absAttributes.MaximumSpectrum.Value,
                        absAttributes.SpectrumStep.Value.HasValue ? absAttributes.SpectrumStep.Value.Value : null)
                );
            // Fluorescence intensity fills both channels from the filter module's excitation and
            // emission pairs. Each scan bound prefers the excitation value and falls back to the
            // emission value on its own, e.g. a null excitation minimum with an emission minimum
            // of 480 gives 480, while the maximum may still come from excitation.
            case FluorescenceIntensityDto intAttributes:
                return new OperationParameters(
                    operation.Id.Value,
                    operation.Ordinal.Value,
                    operation.Name.Value,
                    operation.DisplayName.Value,
                    Channel: null,
                    Iteration: null,
                    PathLength: null,
                    IsRawAbsorbance: false,
                    CurrentSpectrum: null,
                    Type: operation.Type.Value,
                    MeasurementType: measurementOperation?.MeasurementType.Value,
                    MeasurementModeType: measurementMode?.Type.Value,
                    WellScanParameters: (measurementMode?.NumberOfRows.Value, measurementMode?.NumberOfColumns.Value),
                    Channel1Wavelengths: (measurementOperation.FilterModule.Value?.Excitation.Value?.CentralWavelength.Value.ToString() ??
                                 string.Empty,
                        measurementOperation.FilterModule.Value?.Emission.Value?.CentralWavelength.Value.ToString() ??
                        string.Empty),
                    Channel2Wavelengths: (measurementOperation.FilterModule.Value?.Excitation2.Value?.CentralWavelength.Value
                                   .ToString() ?? string.Empty,
                        measurementOperation.FilterModule.Value?.Emission2.Value?.CentralWavelength.Value.ToString() ??
                        string.Empty),
                    WavelengthScanParameters: (intAttributes.MinimumExcitationSpectrum.Value ?? intAttributes.MinimumEmissionSpectrum.Value,
                        intAttributes.MaximumExcitationSpectrum.Value ?? intAttributes.MaximumEmissionSpectrum.Value,
                        intAttributes.ExcitationSpectrumStep.Value ?? intAttributes.EmissionSpectrumStep.Value)
                );
            // Any other attribute type gets no well scan, wavelengths or scan range, only the
            // common identity and measurement fields.
            default:
                return new OperationParameters(
                    operation.Id.Value,
                    operation.Ordinal.Value,
                    operation.Name.Value,
                    operation.DisplayName.Value,
                    Channel: null,
                    Iteration: null,
                    PathLength: null,
                    IsRawAbsorbance: false,
                    CurrentSpectrum: null,
                    Type: operation.Type.Value,
                    MeasurementType: measurementOperation?.MeasurementType.Value,
                    MeasurementModeType: measurementMode?.Type.Value,
                    WellScanParameters: (null, null),
                    Channel1Wavelengths: (string.Empty, string.Empty),
                    Channel2Wavelengths: (string.Empty, string.Empty),
                    WavelengthScanParameters: (null, null, null)
                );
        }
    }

    /// <summary>
    /// Produces one entry per data point, each tagged with its row's identifier.
    /// </summary>
    public static List<StandardTableParameters> GetStandardTableParameters(
        this List<StandardCurveDataElement> tableDetailsList, JsonReader _reader)
    {
        var standardTableParams = new List<StandardTableParameters>();
        foreach (var row in tableDetailsList)
        {
            standardTableParams.AddRange(row.dataPoints.Select(dp => new StandardTableParameters(
                row.identifier,
                dp.isExcluded,
                dp.coordinates,
                FormatValue(dp.xValue, dp.isExcluded),
                FormatValue(dp.yValue, dp.isExcluded),
                FormatValue(dp.xPredicted, dp.isExcluded),
                FormatValue(dp.xDifference, dp.isExcluded)
            )).ToList());
        }

        // Sorting is by identifier through SampleGroupComparator, then by the coordinate's first
        // character, then by the number after it, so B2 comes before B10 where a plain string sort
        // would not. Coordinates must be one character followed by an integer, since int.Parse
        // throws on anything else.
        return standardTableParams
            .OrderBy((StandardTableParameters x) => x.Identifier, new SampleGroupComparator())
            .ThenBy((StandardTableParameters e) => e.Coordinates.FirstOrDefault())
            .ThenBy(e =>
            {
                var num = e.Coordinates;
                return int.Parse(num.Substring(1, num.Length - 1));
            })
            .ToList();

        // Null, exactly zero and excluded points all show the localized not-applicable text, or an
        // empty string when the reader returns null for that key, so a measured value of 0 is
        // shown the same way as a missing one.
        string FormatValue(double? value, bool isExcluded)
        {
            return !value.HasValue || value == 0.0 || isExcluded
                ? _reader.Get("export.calculation_results.not_applicable") ?? string.Empty
                : HelperFunctions.FormatEvaluationResult(value);
        }
    }

    /// <summary>
    /// Maps the delimiter setting to the character written between fields; an enum value outside
    /// the four cases throws ArgumentOutOfRangeException.
    /// </summary>
    public static char GetSymbol(this Delimiter delimiter)
    {
        switch (delimiter)
        {
            case Delimiter.COMMA: return ',';
            case Delimiter.TAB: return '\t';
            case Delimiter.SEMICOLON: return ';';
            case Delimiter.SPACE: return ' ';
            default: throw new ArgumentOutOfRangeException(nameof(delimiter), "Invalid delimiter");
        }
    }

    /// <summary>
    /// Picks the metric matching the requested statistic; a statistic without a case here returns
    /// null, the same as a metric that is itself null.
    /// </summary>
    public static double? GetAssociatedResult(this Statistic statisticType, StatisticalMetricDto sampleMetrics)
    {
        switch (statisticType)
        {
            case Statistic.AVG:
                return sampleMetrics.Mean;
            case Statistic.MDN:
                return sampleMetrics.Median;
            case Statistic.SD:
                return sampleMetrics.Std;
            case Statistic.CV:
                return sampleMetrics.Cv;
            case Statistic.MIN:
                return sampleMetrics.Min;
            case Statistic.MAX:
                return sampleMetrics.Max;
            case Statistic.SUM:
                return sampleMetrics.Sum;
            default:
                return null;
        }
    }
}
