/*
 * Pause step that derives from OperationAttributes, holding a duration and a table position.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class DelayDto : OperationAttributes
    {
        public PartialType<double> Duration { get; set; }
        public PartialType<EnumTypes.TablePosition> Position { get; set; }
    }

}
