/*
 * Loop settings for both PLATE_KINETIC and WELL_KINETIC steps: an iteration count, an optional
 * cycle time held as a long, and shaking options.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{

    public class KineticDto : OperationAttributes
    {
        public PartialType<int> NumberOfIterations { get; set; }
        public PartialType<long?> CycleTime { get; set; } 
        public PartialType<bool> Shaking { get; set; }

        public PartialType<EnumTypes.MeasurementOrder> MeasurementOrder { get; set; }
        /// <summary>
        /// These two are nullable while the Shaking flag is not. ShakeSpeed here is an int, whereas
        /// ShakeDto uses an enum.
        /// </summary>
        public PartialType<EnumTypes.ShakeDirection?> ShakeMode { get; set; } 
        public PartialType<int?> ShakeSpeed { get; set; } 


    }


}
