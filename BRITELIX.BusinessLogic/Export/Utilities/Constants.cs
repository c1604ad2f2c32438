/*
 * Static lookup data for export: which operation types produce no measurement data, the
 * localization keys for sample-type prefix characters, and the limits for fluorescence intensity
 * measurement types. All three are built once when the type is initialized.
 */
using System.Collections.Immutable;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Dtos.Validators.Operations;

namespace BRITELIX.BusinessLogic.Export.Utilities;

internal class Constants
{
    /// <summary>
    /// Membership set for operation types that do not measure, including UNDEFINED, so an
    /// unrecognized operation is grouped with them.
    /// </summary>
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

    /// <summary>
    /// Keys are single-character sample-type prefixes, with a space meaning no sample and a dash
    /// meaning undefined; values are localization keys in the same export.* form passed to the
    /// reader. Being immutable, the table cannot be altered after initialization.
    /// </summary>
    public static readonly ImmutableDictionary<string, string> SAMPLE_TYPE_PREFIX_MAPPER = new Dictionary<string, string>
    {
        { " ", "export.plate_map_info.none" },
        { "B", "export.plate_map_info.blank" },
        { "-", "export.plate_map_info.undefined" },
        { "C", "export.plate_map_info.control" },
        { "S", "export.plate_map_info.standard" },
        { "U", "export.plate_map_info.unknown" }
    }.ToImmutableDictionary();

    /// <summary>
    /// Each key pairs a fluorescence measurement type with a null mode type, so a lookup finds an
    /// entry only when the mode part of the key is null; the limits come from OperationConstants.
    /// The field is readonly only as a reference, so its entries can still be changed.
    /// </summary>
    public static readonly Dictionary<(MeasurementType?, MeasurementModeType?), int> FI_MEASUREMENT_LIMITS = new()
    {
        { (MeasurementType.SINGLE, null), OperationConstants.MAX_FI_SINGLE_STANDARD_LIMIT },
        { (MeasurementType.EXCITATION_SCAN, null), OperationConstants.MAX_FI_EXCITATION_SCAN_LIMIT },
        { (MeasurementType.EMISSION_SCAN, null), OperationConstants.MAX_FI_EMISSION_SCAN_LIMIT },
        { (MeasurementType.DUAL_EXCITATION_SEQUENTIAL, null), OperationConstants.MAX_FI_DUAL_EXCITATION_SEQUENTIAL_LIMIT },
        { (MeasurementType.DUAL_EMISSION_SEQUENTIAL, null), OperationConstants.MAX_FI_DUAL_EMISSION_SEQUENTIAL_LIMIT },
        { (MeasurementType.DUAL_ALL_SEQUENTIAL, null), OperationConstants.MAX_FI_DUAL_ALL_SEQUENTIAL_LIMIT },
        { (MeasurementType.DUAL_EXCITATION_SIMULTANEOUS, null), OperationConstants.MAX_FI_DUAL_EXCITATION_SIMULTANEOUS_LIMIT },
        { (MeasurementType.DUAL_EMISSION_SIMULTANEOUS, null), OperationConstants.MAX_FI_DUAL_EMISSION_SIMULTANEOUS_LIMIT },
        { (MeasurementType.DUAL_ALL_SIMULTANEOUS, null), OperationConstants.MAX_FI_DUAL_ALL_SIMULTANEOUS_LIMIT }
    };
}
