using System.Collections.Immutable;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.BusinessLogic.Export.Utilities;

internal class Constants
{
    public static readonly IReadOnlySet<OperationType> NON_MEASUREMENT_OPERATIONS = new HashSet<OperationType>()
    {
        OperationType.Shake,
        OperationType.Incubate,
        OperationType.Evaporate,
        OperationType.RecordKinetic,
        OperationType.CarouselInsert,
        OperationType.CarouselMove,
        OperationType.CarouselRemove,
        OperationType.CarouselWait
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
        { (MeasurementType.MitochondrialPotential, MeasurementModeType.Well), 1000000000 },
        { (MeasurementType.MitochondrialPotential, MeasurementModeType.Condensation), 1000000000 },
        { (MeasurementType.FRET, null), 1000000000 },
        { (MeasurementType.LuminescenceIntensity, null), 1000000000 },
        { (MeasurementType.LuminescenceKinetic, null), 1000000000 },
        { (MeasurementType.LuminescenceSpectralScan, null), 1000000000 },
        { (MeasurementType.FluorescencePolarization, null), 1000000000 },
        { (MeasurementType.MicroscopicImaging, null), 1000000000 },
        { (MeasurementType.FluorescenceSpectralScan, null), 1000000000 },
        { (MeasurementType.HomogeneousTimeResolvedFluorescence, null), 1000000000 }
    };
}
