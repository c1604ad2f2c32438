/*
 * An immutable record holding one operation's export settings, with related optional values
 * grouped into tuples: well-scan rows and columns, excitation and emission wavelengths per
 * channel, and wavelength-scan start, end and configuration.
 */
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.BusinessLogic.Export.Utilities;

internal record OperationParameters(
    int Id,
    int Ordinal,
    string Name,
    string DisplayName,
    int? Channel,
    int? Iteration,
    double? PathLength,
    bool IsRawAbsorbance,
    double? CurrentSpectrum,
    OperationType Type,
    MeasurementType? MeasurementType,
    MeasurementModeType? MeasurementModeType,
    (int? Rows, int? Cols) WellScanParameters,
    (string ExcitationWavelength, string EmissionWavelength) Channel1Wavelengths,
    (string ExcitationWavelength, string EmissionWavelength) Channel2Wavelengths,
    (double? StartWavelength, double? EndWavelength, double? SpectConfig) WavelengthScanParameters);
