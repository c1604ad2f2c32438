using System.Collections.Immutable;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.BusinessLogic.Export.Utilities;

internal class Constants
{
    public static readonly IReadOnlySet<OperationType> NON_MEASUREMENT_OPERATIONS = new HashSet<OperationType>()
    {
        OperationType.SHAKE,
        OperationType.TEMPERATURE,
        OperationType.DELAY,
        OperationType.DISPENSE,
        OperationType.STACKER,
        OperationType.STOP,
        OperationType.UNDEFINED
    };

    public static readonly ImmutableDictionary<string, string> SAMPLE_TYPE_PREFIX_MAPPER = new Dictionary<string, string>
    {
        { " ", "export.plate_map_info.none" },
        { "B", "export.plate_map_info.blank" },
        { "-", "export.plate_map_info.undefined" },
        { "C", "export.plate_map_info.control" },
        { "S", "export.plate_map_info.standard" },
        { "U", "export.plate_map_info.unknown" }
    }.ToImmutableDictionary();

    public static readonly Dictionary<(MeasurementType?, MeasurementModeType?), int> FI_MEASUREMENT_LIMITS = new()
    {
        { (MeasurementType.SINGLE, null), 1000000000 },
        { (MeasurementType.EXCITATION_SCAN, null), 1000000000 },
        { (MeasurementType.EMISSION_SCAN, null), 1000000000 },
        { (MeasurementType.DUAL_EXCITATION_SEQUENTIAL, null), 1000000000 },
        { (MeasurementType.DUAL_EMISSION_SEQUENTIAL, null), 1000000000 },
        { (MeasurementType.DUAL_ALL_SEQUENTIAL, null), 1000000000 },
        { (MeasurementType.DUAL_EXCITATION_SIMULTANEOUS, null), 1000000000 },
        { (MeasurementType.DUAL_EMISSION_SIMULTANEOUS, null), 1000000000 },
        { (MeasurementType.DUAL_ALL_SIMULTANEOUS, null), 1000000000 }
    };
}
