/*
 * Enhanced luminescence settings that add only a measurement time to MeasurementOperationDto.
 */
namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class LuminescenceEnhancedDto : MeasurementOperationDto
    {
        public PartialType<double> MeasurementTime { get; set; }
    }
}
