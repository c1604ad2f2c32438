/*
 * Settings for an Alpha operation on top of MeasurementOperationDto. Here MeasurementOrder wraps a
 * non-nullable enum, unlike most sibling measurement DTOs. EmissionSpotSize,
 * ExcitationWavelengthLaser and CrosstalkMinimization stay nullable.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class AlphaDto : MeasurementOperationDto
    {
        public PartialType<double?> EmissionSpotSize { get; set; }

        public PartialType<double> EmissionTime { get; set; }

        public PartialType<double> ExcitationTime { get; set; }

        public PartialType<double> DetectionTime { get; set; }

        public PartialType<double> MeasurementHeight { get; set; }

        public PartialType<EnumTypes.MeasurementOrder> MeasurementOrder { get; set; }

        public PartialType<double> RelativeLaserPower { get; set; }

        public PartialType<double?> ExcitationWavelengthLaser { get; set; }

        public PartialType<bool?> CrosstalkMinimization { get; set; }
    }

}
