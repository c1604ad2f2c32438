/*
 * Describes a measurement mode: its type, name, grid of columns and rows, spacing between points
 * and a round-mode flag, each wrapped in PartialType.
 */
namespace BRITELIX.Entities.Dtos;

public class MeasurementMode
{
    public PartialType<EnumTypes.MeasurementModeType> Type { get; set; }

    public PartialType<string> Name { get; set; }

    public PartialType<int?> NumberOfColumns { get; set; }

    public PartialType<int?> NumberOfRows { get; set; }

    public PartialType<double?> DistanceBetweenPoints { get; set; }

    public PartialType<bool?> RoundMode { get; set; }
}
