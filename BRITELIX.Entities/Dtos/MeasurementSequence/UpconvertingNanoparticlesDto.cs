/*
 * Settings for the UPCON operation. Unlike most sibling DTOs, EmissionSpotSize is a non-nullable
 * double, and RelativeLaserPower matches the field of the same name in AlphaDto.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class UpconvertingNanoparticlesDto : MeasurementOperationDto
    {
        public PartialType<double> EmissionSpotSize { get; set; }

        public PartialType<EnumTypes.MeasurementHeadType> MeasurementHead { get; set; }

        
        public PartialType<double> MeasurementHeight { get; set; }

        public PartialType<EnumTypes.MeasurementOrder?> MeasurementOrder { get; set; }

        public PartialType<double> MeasurementTime { get; set; }

        public PartialType<double> RelativeLaserPower { get; set; }
    }
}
