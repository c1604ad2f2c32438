/*
 * Temperature step settings: an adjustment value, an optional action, an optional temperature
 * difference, and a wait flag.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class TemperatureAdjustmentDto : OperationAttributes
    {
        public PartialType<double> Adjust { get; set; }

        public PartialType<EnumTypes.ActionType?> Action { get; set; }

        public PartialType<double?> DiffTemperature { get; set; }

        public PartialType<bool> WaitUntilReached { get; set; }
    }
}
