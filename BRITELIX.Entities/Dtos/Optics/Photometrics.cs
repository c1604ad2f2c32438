/*
 * Base optical properties inherited by FilterConfig: central wavelength, bandwidth, transmittance
 * and polarization, each nullable inside its PartialType.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.Optics
{
    public class Photometrics
    {
        public PartialType<double?> CentralWavelength { get; set; }

        public PartialType<double?> Bandwidth { get; set; }

        public PartialType<double?> Transmittance { get; set; }

        public PartialType<EnumTypes.PolarizationType?> Polarization { get; set; }
    }

}
