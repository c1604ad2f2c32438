/*
 * Settings for a fluorescence intensity operation. OperationClassType maps both FI and FI_MONO to
 * this one class. So it carries filter-style fields such as spot sizes and flash energy, alongside
 * monochromator-style excitation and emission spectrum ranges and steps.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class FluorescenceIntensityDto : MeasurementOperationDto
    {
        public PartialType<bool> BrightSampleMode { get; set; }

        public PartialType<double?> EmissionSpotSize { get; set; }

        public PartialType<double?> ExcitationSpotSize { get; set; }
       

        public PartialType<EnumTypes.FlashEnergy?> FlashEnergy { get; set; }
        /// <summary>
        /// Non-nullable, unlike the spot sizes and flash energy above it.
        /// </summary>
        public PartialType<double> ExcitationWavelengthLaser { get; set; }

        public PartialType<EnumTypes.MeasurementHeadType> MeasurementHead { get; set; }

        public PartialType<double> MeasurementHeight { get; set; }

        public PartialType<EnumTypes.MeasurementOrder?> MeasurementOrder { get; set; }

        public PartialType<double> MeasurementTime { get; set; }

        /// <summary>
        /// The spectrum bounds and steps are all nullable doubles, so an operation without spectral
        /// ranges can leave them unset.
        /// </summary>
        public PartialType<double?> MinimumExcitationSpectrum { get; set; }

        public PartialType<double?> MaximumExcitationSpectrum { get; set; }

        public PartialType<double?> MinimumEmissionSpectrum { get; set; }

        public PartialType<double?> MaximumEmissionSpectrum { get; set; }

        public PartialType<double?> ExcitationSpectrumStep { get; set; }

        public PartialType<double?> EmissionSpectrumStep { get; set; }

        /// <summary>
        /// Same trio as in LuminescenceDto: a non-nullable flag plus a nullable optimized height
        /// and a nullable last-optimization time.
        /// </summary>
        public PartialType<bool> OptimizedMeasurementHeightEnabled { get; set; }

        public PartialType<double?> OptimizedMeasurementHeight { get; set; }
        
        public PartialType<DateTime?> LastOptimization { get; set; }

    }
}
