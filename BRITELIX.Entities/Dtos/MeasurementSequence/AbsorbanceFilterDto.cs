/*
 * Settings for an absorbance filter operation on top of MeasurementOperationDto. Of its four
 * fields, only MeasurementTime wraps a non-nullable value.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class AbsorbanceFilterDto : MeasurementOperationDto
    {

        public PartialType<double?> MeasurementHeight { get; set; }

        public PartialType<EnumTypes.MeasurementOrder?> MeasurementOrder { get; set; }


        public PartialType<double> MeasurementTime { get; set; }

        public PartialType<double?> PathLength { get; set; }
    }

}
