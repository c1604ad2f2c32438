/*
 * Shake step settings: diameter, duration, table position, direction, and a speed chosen from the
 * ShakeSpeed enum.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class ShakeDto : OperationAttributes
    {
        public PartialType<double> Diameter { get; set; }

        public PartialType<double> Duration { get; set; }

        public PartialType<EnumTypes.TablePosition> Position { get; set; }

        public PartialType<EnumTypes.ShakeDirection> ShakeMode { get; set; }

        public PartialType<EnumTypes.ShakeSpeed> Speed { get; set; }

    }

}
