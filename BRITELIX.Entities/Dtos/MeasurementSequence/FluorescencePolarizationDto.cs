/*
 * Settings for a fluorescence polarization operation on top of MeasurementOperationDto.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class FluorescencePolarizationDto : MeasurementOperationDto
    {
        public PartialType<bool> BrightSampleMode { get; set; }

        public PartialType<double?> EmissionSpotSize { get; set; }

        public PartialType<double?> ExcitationSpotSize { get; set; }

        public PartialType<EnumTypes.FlashEnergy?> FlashEnergy { get; set; }

        /// <summary>
        /// The only field here that FluorescenceIntensityDto lacks. Every other property matches
        /// that class by name and type.
        /// </summary>
        public PartialType<double> GFactor { get; set; }

        public PartialType<DateTime?> LastOptimization { get; set; }

        public PartialType<EnumTypes.MeasurementHeadType> MeasurementHead { get; set; }

        public PartialType<double> MeasurementHeight { get; set; }

        public PartialType<EnumTypes.MeasurementOrder?> MeasurementOrder { get; set; }

        public PartialType<double> MeasurementTime { get; set; }
    }

}
