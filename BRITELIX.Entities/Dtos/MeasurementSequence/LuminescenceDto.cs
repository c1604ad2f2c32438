/*
 * Settings for luminescence operations. OperationClassType maps Lum, LUM_MONO and LUM_BYPASS all
 * to this class.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class LuminescenceDto : MeasurementOperationDto
    {

        public PartialType<double?> EmissionSpotSize { get; set; }

        public PartialType<EnumTypes.MeasurementHeadType> MeasurementHead { get; set; }

        public PartialType<double> MeasurementHeight { get; set; }

        public PartialType<EnumTypes.MeasurementOrder?> MeasurementOrder { get; set; }

        public PartialType<double> MeasurementTime { get; set; }

        /// <summary>
        /// Optimization fields that share names and types with FluorescenceIntensityDto.
        /// </summary>
        public PartialType<bool> OptimizedMeasurementHeightEnabled { get; set; }

        public PartialType<double?> OptimizedMeasurementHeight { get; set; }

        public PartialType<DateTime?> LastOptimization { get; set; }

    }

}
