/*
 * Plain holder for one measurement operation's settings: id, type, display name, measurement type
 * and mode, kinetic iteration, two string pairs of wavelengths and current spectrum, all settable,
 * with no logic.
 */
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.BusinessLogic.Export.Utilities
{
    public class OperationParameters
    {
        public int? Id { get; set; }
        public OperationType Type { get; set; }
        public string? DisplayName { get; set; }
        public MeasurementType? MeasurementType { get; set; }
        public MeasurementModeType? MeasurementModeType { get; set; }
        public int? Iteration { get; set; }
        public (string,string) Channel1Wavelengths { get; set; }
        public (string,string) Channel2Wavelengths { get; set; }
        public double? CurrentSpectrum { get; set; }
    }
}
