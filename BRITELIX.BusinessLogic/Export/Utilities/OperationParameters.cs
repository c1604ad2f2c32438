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
    (int? ScanType, int? DelayBetweenReads) WellScanParameters,
    (string Channel1Wavelength, string Channel2Wavelength) Channel1Wavelengths,
    (string Channel1Wavelength, string Channel2Wavelength) Channel2Wavelengths,
    (double? StartWavelength, double? EndWavelength, double? SpectConfig) WavelengthScanParameters);
