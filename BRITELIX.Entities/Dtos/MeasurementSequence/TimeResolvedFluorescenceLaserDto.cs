/*
 * Settings for laser-based time-resolved fluorescence. Compared with the lamp variant, it has a
 * laser wavelength instead of flash energy and spot sizes. It has no DelayTime, EmissionTime or
 * MeasurementOrder.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class TimeResolvedFluorescenceLaserDto : MeasurementOperationDto
    {

        public PartialType<bool> DecayCurveMode { get; set; }

        public PartialType<double> ExcitationWavelengthLaser { get; set; }

        public PartialType<DateTime?> LastOptimization { get; set; }

        public PartialType<EnumTypes.MeasurementHeadType> MeasurementHead { get; set; }

        public PartialType<double> MeasurementHeight { get; set; }

        public PartialType<double> MeasurementTime { get; set; }

        public PartialType<WindowParameters> WindowParameters { get; set; }

    }
}
