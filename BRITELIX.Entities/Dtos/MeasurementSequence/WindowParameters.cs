/*
 * Four timing values for a window group, used by both time-resolved fluorescence DTOs. Even the
 * window count is stored as a double.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class WindowParameters
    {
        public PartialType<double> Delay { get; set; }

        public PartialType<double> WindowTime { get; set; }

        public PartialType<double> NumberOfSequentialWindows { get; set; }

        public PartialType<double> WindowPauseTime { get; set; }
    }
}
