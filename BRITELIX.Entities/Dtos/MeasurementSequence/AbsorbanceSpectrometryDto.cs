/*
 * Settings for an absorbance spectrometry operation on top of MeasurementOperationDto. Besides the
 * spectrum range, it carries an optional bandwidth.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class AbsorbanceSpectrometryDto : MeasurementOperationDto
    {
        public PartialType<EnumTypes.BandMode> BandMode { get; set; }

        public PartialType<double?> Bandwidth { get; set; }

        public PartialType<double?> MeasurementTime { get; set; }

        public PartialType<double?> MaximumSpectrum { get; set; }

        public PartialType<double> MeasurementHeight { get; set; }

        public PartialType<double?> MinimumSpectrum { get; set; }

        public PartialType<double?> PathLength { get; set; }

        public PartialType<EnumTypes.MeasurementOrder?> MeasurementOrder { get; set; }

        /// <summary>
        /// The list itself is nullable inside the PartialType, so it may be absent rather than
        /// empty.
        /// </summary>
        public PartialType<List<int>?> Wavelengths { get; set; }
    }

}
