/*
 * Ultra-sensitive luminescence settings: a measurement time plus an emission wavelength held as a
 * string.
 */
namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class LuminescenceUltraSensitiveDto: MeasurementOperationDto
    {
        public PartialType<double> MeasurementTime { get; set; }
        public PartialType<string> EmissionWavelength { get; set; }
    }
}
