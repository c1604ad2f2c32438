/*
 * Settings for the high-throughput Alpha operation. Unlike AlphaDto, every field is non-nullable,
 * and EmissionWavelength is held as a string.
 */
namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class AlphaHighThroughputDto : MeasurementOperationDto 
    {
        public PartialType<bool> CrosstalkMinimization { get; set; }
        public PartialType<double> DetectionTime { get; set; }
        public PartialType<string> EmissionWavelength { get; set; }
        public PartialType<double> ExcitationTime { get; set; }
        public PartialType<double> ExcitationWavelengthLaser { get; set; }
    }
}
