/*
 * Settings for an absorbance monochromator operation on top of MeasurementOperationDto, each held
 * in a PartialType.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class AbsorbanceMonochromatorDto : MeasurementOperationDto
    {
        public PartialType<EnumTypes.BandMode> BandMode { get; set; }

        public PartialType<double?> MeasurementTime { get; set; }

        public PartialType<double> MeasurementHeight { get; set; }

        public PartialType<bool> PathLengthCorrectionEnabled { get; set; }

        /// <summary>
        /// The spectrum bounds are nullable doubles, so a fixed-wavelength setup can leave them
        /// unset.
        /// </summary>
        public PartialType<double?> MaximumSpectrum { get; set; }

        public PartialType<double?> MinimumSpectrum { get; set; }

        public PartialType<double?> PathLength { get; set; }

        /// <summary>
        /// The step is a nullable int, unlike the double spectrum bounds.
        /// </summary>
        public PartialType<int?> SpectrumStep { get; set; }

        public PartialType<EnumTypes.MeasurementOrder?> MeasurementOrder { get; set; }
    }

}
