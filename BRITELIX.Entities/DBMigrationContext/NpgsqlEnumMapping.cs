using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;

namespace BRITELIX.Entities.DBMigrationContext;

/// <summary>
/// EF Core 9+ maps CLR enums to PostgreSQL enums only when they are mapped in UseNpgsql(…, o => o.MapProtocolEnums()).
/// The names are those of ProtocolDBContext.PostgressEnumConfig; the NpgsqlDataSource needs the same MapEnum calls.
/// </summary>
public static class NpgsqlEnumMapping
{
    public static NpgsqlDbContextOptionsBuilder MapProtocolEnums(this NpgsqlDbContextOptionsBuilder options)
    {
        return options
            .MapEnum<EnumTypes.ExportType>("auto_export_type_enum")
            .MapEnum<EnumTypes.ExportLayoutType>("auto_export_layout_type_enum")
            .MapEnum<EnumTypes.ExportFormat>("auto_export_format_enum")
            .MapEnum<EnumTypes.FileParameters>("auto_export_filename_parameters_enum")
            .MapEnum<EnumTypes.Delimiter>("auto_export_delimiter_enum")
            .MapEnum<EnumTypes.OperationType>("operation_type_enum")
            .MapEnum<EnumTypes.PolarizationType>("optical_filter_polarization_enum")
            .MapEnum<EnumTypes.OpticsOrigin>("optical_filter_origin_enum")
            .MapEnum<EnumTypes.CalculationType>("calculation_type_enum")
            .MapEnum<EnumTypes.SampleType>("sample_group_type_enum")
            .MapEnum<EnumTypes.ScreenState>("screen_screen_state_enum")
            .MapEnum<EnumTypes.WellShapeTop>("plate_type_well_shape_top_enum")
            .MapEnum<EnumTypes.WellShapeBottom>("plate_type_well_shape_bottom_enum")
            .MapEnum<EnumTypes.PlateColor>("plate_type_plate_color_enum")
            .MapEnum<EnumTypes.PlateBottomTransparency>("plate_type_bottom_transparency_enum")
            .MapEnum<EnumTypes.FillDirection>("sample_group_fill_direction_enum")
            .MapEnum<EnumTypes.ConcentrationUnit>("sample_group_concentration_units_enum")
            .MapEnum<EnumTypes.OpticalFilterSupportedMeasurements>("optical_filter_supported_measurements_enum")
            .MapEnum<EnumTypes.MirrorUseWith>("mirror_use_with_enum");
    }
}
