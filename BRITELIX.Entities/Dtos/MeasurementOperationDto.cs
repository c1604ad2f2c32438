/*
 * Adds measurement settings to the shared OperationAttributes: filter module, single-channel flag,
 * measurement type, mode, optics system, optimized-parameter timestamps and settling time, each
 * wrapped in PartialType.
 */
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Optics;
using BRITELIX.Entities.JSONSchemaAttributes;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos;

[AttributePreProcessor]
public class MeasurementOperationDto : OperationAttributes
{
    public PartialType<FilterModule> FilterModule { get; set; }

    public PartialType<bool> IsSingleChannel { get; set; }

    public PartialType<EnumTypes.MeasurementType?> MeasurementType { get; set; }

    public PartialType<MeasurementMode> Mode { get; set; }

    public PartialType<EnumTypes.OpticsSystem?> OpticsSystem { get; set; }

    /// <summary>
    /// Maps a parameter name to a DateTime; the dictionary itself may be null.
    /// </summary>
    public PartialType<Dictionary<string, DateTime>?> OptimizedParameters { get; set; }

    public PartialType<double> SettlingTime { get; set; }
}
