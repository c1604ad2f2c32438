using System;
using System.Collections.Generic;
using BRITELIX.Entities.EnumTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using BRITELIX.Entities.Dtos;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using BRITELIX.Entities.DBMigrationContext;

#nullable disable

namespace BRITELIX.Entities.Migrations
{
    partial class Migration23
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.12")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "auto_export_delimiter_enum", new[] { "comma", "tab", "semicolon", "space" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "auto_export_filename_parameters_enum", new[] { "timestamp", "device_id", "run_date", "protocol_name", "username" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "auto_export_format_enum", new[] { "csv", "txt", "json", "xml", "kal" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "auto_export_layout_type_enum", new[] { "standard", "dataOnly" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "auto_export_type_enum", new[] { "plate", "list", "list_collapse" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "calculation_type_enum", new[] { "basic", "blank", "statistic", "standard_curve" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "mirror_use_with_enum", new[] { "abf", "abs_mono", "abs", "alpha", "alpha_ht", "custom", "delay", "dispense", "fi", "fi_mono", "fp", "plate_kinetic", "well_kinetic", "lum", "lum_mono", "lum_enhanced", "lum_ultra", "shake", "stacker", "stop", "temperature", "trf_lamp", "trf_laser", "undefined", "upcon" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "operation_type_enum", new[] { "abf", "abs_mono", "abs", "alpha", "alpha_ht", "custom", "delay", "dispense", "fi", "fi_mono", "fp", "plate_kinetic", "well_kinetic", "lum", "lum_mono", "lum_bypass", "lum_enhanced", "lum_ultra", "shake", "stacker", "stop", "temperature", "trf_lamp", "trf_laser", "undefined", "upcon" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "optical_filter_origin_enum", new[] { "factory_preset", "user_defined", "custom" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "optical_filter_polarization_enum", new[] { "none", "p", "s" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "optical_filter_supported_measurements_enum", new[] { "abf", "abs_mono", "abs", "alpha", "alpha_ht", "custom", "delay", "dispense", "fi", "fi_mono", "fp", "plate_kinetic", "well_kinetic", "lum", "lum_mono", "lum_enhanced", "lum_ultra", "shake", "stacker", "stop", "temperature", "trf_lamp", "trf_laser", "undefined", "upcon" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "plate_type_bottom_transparency_enum", new[] { "opaque", "clear" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "plate_type_plate_color_enum", new[] { "black", "white", "light_grey", "clear", "other" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "plate_type_well_shape_bottom_enum", new[] { "f_bottom", "v_bottom", "u_bottom", "c_bottom" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "plate_type_well_shape_top_enum", new[] { "round", "square" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "sample_group_concentration_units_enum", new[] { "M", "mM", "µM", "nM", "pM", "mg/mL" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "sample_group_fill_direction_enum", new[] { "rows_lrtb", "rows_rltb", "rows_lrbt", "rows_rlbt", "columns_tblr", "columns_tbrl", "columns_btlr", "columns_btrl" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "sample_group_type_enum", new[] { "none", "blank", "undefined", "control", "standard", "unknown" });
            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "screen_screen_state_enum", new[] { "1", "2", "3", "4", "5", "6" });
            NpgsqlModelBuilderExtensions.HasPostgresExtension(modelBuilder, "uuid-ossp");
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            RelationalModelBuilderExtensions.HasSequence<int>(modelBuilder, "operation_id_seq");

            RelationalModelBuilderExtensions.HasSequence<int>(modelBuilder, "screen_id_seq");

            RelationalModelBuilderExtensions.HasSequence<int>(modelBuilder, "well_measurement_id_seq");

            modelBuilder.Entity("BRITELIX.Entities.AutoExport", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id")
                        .HasDefaultValueSql("uuid_generate_v4()");

                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("CreatedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("created_by");

                    b.Property<Delimiter?>("Delimiter")
                        .HasColumnType("auto_export_delimiter_enum")
                        .HasColumnName("delimiter");

                    b.Property<string>("Filename")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("filename");

                    b.Property<FileParameters[]>("FilenameParameters")
                        .IsRequired()
                        .HasColumnType("auto_export_filename_parameters_enum[]")
                        .HasColumnName("filename_parameters");

                    b.Property<ExportFormat>("Format")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("auto_export_format_enum")
                        .HasColumnName("format")
                        .HasDefaultValue(ExportFormat.CSV);

                    b.Property<DateTime>("LastModifiedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("last_modified_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("LastModifiedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("last_modified_by");

                    b.Property<ExportLayoutType>("LayoutType")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("auto_export_layout_type_enum")
                        .HasColumnName("layout_type")
                        .HasDefaultValue(ExportLayoutType.STANDARD);

                    b.Property<Guid?>("ProtocolId")
                        .HasColumnType("uuid")
                        .HasColumnName("protocol_id");

                    b.Property<Guid?>("ProtocolVersion")
                        .HasColumnType("uuid")
                        .HasColumnName("protocol_version");

                    b.Property<ExportType>("Type")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("auto_export_type_enum")
                        .HasColumnName("type")
                        .HasDefaultValue(ExportType.LIST);

                    b.HasKey("Id");

                    b.HasIndex("ProtocolId", "ProtocolVersion");

                    b.ToTable("auto_export");
                });

            modelBuilder.Entity("BRITELIX.Entities.Calculation", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id")
                        .HasDefaultValueSql("uuid_generate_v4()");

                    b.Property<string>("Attributes")
                        .IsRequired()
                        .HasColumnType("json")
                        .HasColumnName("attributes");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<string>("CreatedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("created_by");

                    b.Property<string>("DisplayName")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("display_name");

                    b.Property<DateTime>("LastModifiedAt")
                        .HasColumnType("timestamp")
                        .HasColumnName("last_modified_at");

                    b.Property<string>("LastModifiedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("last_modified_by");

                    b.Property<int>("Ordinal")
                        .HasColumnType("integer")
                        .HasColumnName("ordinal");

                    b.Property<string>("Parameters")
                        .IsRequired()
                        .HasColumnType("text")
                        .HasColumnName("parameters");

                    b.Property<Guid?>("ProtocolId")
                        .HasColumnType("uuid")
                        .HasColumnName("protocol_id");

                    b.Property<Guid?>("ProtocolVersion")
                        .HasColumnType("uuid")
                        .HasColumnName("protocol_version");

                    b.Property<CalculationType>("Type")
                        .HasColumnType("calculation_type_enum")
                        .HasColumnName("type");

                    b.HasKey("Id");

                    b.HasIndex("ProtocolId", "ProtocolVersion");

                    b.ToTable("calculation");
                });

            modelBuilder.Entity("BRITELIX.Entities.IterationData", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id")
                        .HasDefaultValueSql("uuid_generate_v4()");

                    b.Property<int>("Iteration")
                        .HasColumnType("integer")
                        .HasColumnName("iteration");

                    b.Property<int?>("OperationId")
                        .HasColumnType("integer")
                        .HasColumnName("operation_id");

                    b.Property<string>("OperationName")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("operation_name");

                    b.Property<string>("Results")
                        .IsRequired()
                        .HasColumnType("json")
                        .HasColumnName("results");

                    b.Property<int?>("ScreenId")
                        .HasColumnType("integer")
                        .HasColumnName("screen_id");

                    b.HasKey("Id");

                    b.HasIndex("Iteration")
                        .HasDatabaseName("IX_iteration_data_iteration");

                    b.HasIndex("OperationId");

                    b.HasIndex("ScreenId");

                    b.ToTable("iteration_data");
                });

            modelBuilder.Entity("BRITELIX.Entities.Login", b =>
                {
                    b.Property<string>("Sub")
                        .HasColumnType("varchar")
                        .HasColumnName("sub");

                    b.Property<string>("BirthDate")
                        .HasColumnType("varchar")
                        .HasColumnName("birthdate");

                    b.Property<string>("Email")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("email");

                    b.Property<bool?>("Email_Verified")
                        .HasColumnType("boolean")
                        .HasColumnName("email_verified");

                    b.Property<string>("Family_Name")
                        .HasColumnType("varchar")
                        .HasColumnName("family_name");

                    b.Property<string>("Gender")
                        .HasColumnType("varchar")
                        .HasColumnName("gender");

                    b.Property<string>("Given_Name")
                        .HasColumnType("varchar")
                        .HasColumnName("given_name");

                    b.Property<string>("Locale")
                        .HasColumnType("varchar")
                        .HasColumnName("locale");

                    b.Property<string>("Middle_Name")
                        .HasColumnType("varchar")
                        .HasColumnName("middle_name");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("name");

                    b.Property<string>("Nickname")
                        .HasColumnType("varchar")
                        .HasColumnName("nickname");

                    b.Property<string>("Password")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("password");

                    b.Property<string>("Phone_Number")
                        .HasColumnType("varchar")
                        .HasColumnName("phone_number");

                    b.Property<bool?>("Phone_Number_Verified")
                        .HasColumnType("boolean")
                        .HasColumnName("phone_number_verified");

                    b.Property<string>("Picture")
                        .HasColumnType("varchar")
                        .HasColumnName("picture");

                    b.Property<string>("Preferred_Username")
                        .HasColumnType("varchar")
                        .HasColumnName("preferred_username");

                    b.Property<string>("Profile")
                        .HasColumnType("varchar")
                        .HasColumnName("profile");

                    b.Property<string>("Role")
                        .HasColumnType("varchar")
                        .HasColumnName("role");

                    b.Property<DateTime?>("Updated_At")
                        .HasColumnType("timestamp without time zone")
                        .HasColumnName("updated_at");

                    b.Property<string>("Website")
                        .HasColumnType("varchar")
                        .HasColumnName("website");

                    b.Property<string>("ZoneInfo")
                        .HasColumnType("varchar")
                        .HasColumnName("zoneinfo");

                    b.HasKey("Sub");

                    b.ToTable("login");
                });

            modelBuilder.Entity("BRITELIX.Entities.Mirror", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id")
                        .HasDefaultValueSql("uuid_generate_v4()");

                    b.Property<string>("Barcode")
                        .HasColumnType("varchar")
                        .HasColumnName("barcode");

                    b.Property<string>("Comments")
                        .HasColumnType("text")
                        .HasColumnName("comments");

                    b.Property<int?>("Cut_Off_Wavelength")
                        .HasColumnType("integer")
                        .HasColumnName("cut_off_wavelength");

                    b.Property<int?>("Cut_On_Wavelength")
                        .HasColumnType("integer")
                        .HasColumnName("cut_on_wavelength");

                    b.Property<string>("Description")
                        .HasColumnType("text")
                        .HasColumnName("description");

                    b.Property<bool?>("Is_Bias")
                        .HasColumnType("boolean")
                        .HasColumnName("is_bias");

                    b.Property<bool?>("Is_Bottom")
                        .HasColumnType("boolean")
                        .HasColumnName("is_bottom");

                    b.Property<bool?>("Is_Dual")
                        .HasColumnType("boolean")
                        .HasColumnName("is_dual");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("name");

                    b.Property<int>("Reflect_Lower_Wavelength")
                        .HasColumnType("integer")
                        .HasColumnName("reflect_lower_wavelength");

                    b.Property<int>("Reflect_Upper_Wavelength")
                        .HasColumnType("integer")
                        .HasColumnName("reflect_upper_wavelength");

                    b.Property<int?>("Slot")
                        .HasColumnType("integer")
                        .HasColumnName("slot");

                    b.Property<int>("Transmit_Lower_Wavelength")
                        .HasColumnType("integer")
                        .HasColumnName("transmit_lower_wavelength");

                    b.Property<int>("Transmit_Upper_Wavelength")
                        .HasColumnType("integer")
                        .HasColumnName("transmit_upper_wavelength");

                    b.Property<MirrorUseWith[]>("Usewith")
                        .HasColumnType("mirror_use_with_enum[]")
                        .HasColumnName("use_with");

                    b.HasKey("Id");

                    b.ToTable("mirror");
                });

            modelBuilder.Entity("BRITELIX.Entities.Operation", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id")
                        .HasDefaultValueSql("nextval('operation_id_seq')");

                    b.Property<string>("Attributes")
                        .HasColumnType("json")
                        .HasColumnName("attributes");

                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("CreatedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("created_by");

                    b.Property<string>("DisplayName")
                        .HasColumnType("text")
                        .HasColumnName("display_name");

                    b.Property<DateTime>("LastModifiedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("last_modified_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("LastModifiedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("last_modified_by");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("name");

                    b.Property<int>("Ordinal")
                        .HasColumnType("integer")
                        .HasColumnName("ordinal");

                    b.Property<int?>("ParentId")
                        .HasColumnType("integer")
                        .HasColumnName("parent_id");

                    b.Property<Guid?>("ProtocolId")
                        .HasColumnType("uuid")
                        .HasColumnName("protocol_id");

                    b.Property<Guid?>("ProtocolVersion")
                        .HasColumnType("uuid")
                        .HasColumnName("protocol_version");

                    b.Property<OperationType>("Type")
                        .HasColumnType("operation_type_enum")
                        .HasColumnName("type");

                    b.HasKey("Id");

                    b.HasIndex("ParentId");

                    b.HasIndex("ProtocolId", "ProtocolVersion");

                    b.ToTable("operation");
                });

            modelBuilder.Entity("BRITELIX.Entities.OperationResults", b =>
                {
                    b.Property<int>("ScreenId")
                        .HasColumnType("integer")
                        .HasColumnName("screen_id");

                    b.Property<string>("OperationName")
                        .HasColumnType("varchar")
                        .HasColumnName("operation_name");

                    b.Property<string>("Measurements")
                        .IsRequired()
                        .HasColumnType("json")
                        .HasColumnName("measurements");

                    b.HasKey("ScreenId", "OperationName");

                    b.ToTable("operation_results");
                });

            modelBuilder.Entity("BRITELIX.Entities.OpticalFilter", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id")
                        .HasDefaultValueSql("uuid_generate_v4()");

                    b.Property<int?>("Bandwidth")
                        .HasColumnType("integer")
                        .HasColumnName("bandwidth");

                    b.Property<string>("Barcode")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("barcode");

                    b.Property<int>("Central_Wavelength")
                        .HasColumnType("integer")
                        .HasColumnName("central_wavelength");

                    b.Property<DateTime>("Created_At")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("Created_By")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("created_by");

                    b.Property<string>("Description")
                        .HasColumnType("varchar")
                        .HasColumnName("description");

                    b.Property<DateTime>("Last_Modified_At")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("last_modified_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("Last_Modified_By")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("last_modified_by");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("name");

                    b.Property<OpticsOrigin>("OpticsOrigin")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("optical_filter_origin_enum")
                        .HasColumnName("origin")
                        .HasDefaultValue(OpticsOrigin.FACTORY_PRESET);

                    b.Property<PolarizationType?>("PolarizationType")
                        .HasColumnType("optical_filter_polarization_enum")
                        .HasColumnName("polarization");

                    b.Property<OpticalFilterSupportedMeasurements[]>("SupportedMeasurements")
                        .IsRequired()
                        .HasColumnType("optical_filter_supported_measurements_enum[]")
                        .HasColumnName("supported_measurements");

                    b.Property<int?>("Transmittance")
                        .HasColumnType("integer")
                        .HasColumnName("transmittance");

                    b.HasKey("Id");

                    b.ToTable("optical_filter");
                });

            modelBuilder.Entity("BRITELIX.Entities.PlateMap", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id")
                        .HasDefaultValueSql("uuid_generate_v4()");

                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("CreatedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("created_by");

                    b.Property<string>("Description")
                        .HasColumnType("varchar")
                        .HasColumnName("description");

                    b.Property<DateTime>("LastModifiedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("last_modified_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("LastModifiedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("last_modified_by");

                    b.Property<string>("Map")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("map");

                    b.Property<string>("Name")
                        .HasColumnType("varchar")
                        .HasColumnName("name");

                    b.Property<Guid?>("PlateTypeId")
                        .HasColumnType("uuid")
                        .HasColumnName("plate_type_id");

                    b.Property<string>("TargetFormat")
                        .IsRequired()
                        .HasColumnType("json")
                        .HasColumnName("target_format");

                    b.HasKey("Id");

                    b.HasIndex("PlateTypeId");

                    b.ToTable("plate_map");
                });

            modelBuilder.Entity("BRITELIX.Entities.PlateType", b =>
                {
                    b.Property<Guid>("Guid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id")
                        .HasDefaultValueSql("uuid_generate_v4()");

                    b.Property<PlateBottomTransparency>("BottomTransparency")
                        .HasColumnType("plate_type_bottom_transparency_enum")
                        .HasColumnName("bottom_transparency");

                    b.Property<double?>("CornerWell1X")
                        .HasColumnType("double precision")
                        .HasColumnName("corner_well_1X");

                    b.Property<double?>("CornerWell1Y")
                        .HasColumnType("double precision")
                        .HasColumnName("corner_well_1Y");

                    b.Property<double?>("CornerWell2X")
                        .HasColumnType("double precision")
                        .HasColumnName("corner_well_2X");

                    b.Property<double?>("CornerWell2Y")
                        .HasColumnType("double precision")
                        .HasColumnName("corner_well_2Y");

                    b.Property<double?>("CornerWell3X")
                        .HasColumnType("double precision")
                        .HasColumnName("corner_well_3X");

                    b.Property<double?>("CornerWell3Y")
                        .HasColumnType("double precision")
                        .HasColumnName("corner_well_3Y");

                    b.Property<double?>("CornerWell4X")
                        .HasColumnType("double precision")
                        .HasColumnName("corner_well_4X");

                    b.Property<double?>("CornerWell4Y")
                        .HasColumnType("double precision")
                        .HasColumnName("corner_well_4Y");

                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("CreatedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("created_by");

                    b.Property<double?>("FlangeHeight")
                        .HasColumnType("double precision")
                        .HasColumnName("flange_height");

                    b.Property<double?>("Height")
                        .HasColumnType("double precision")
                        .HasColumnName("height");

                    b.Property<bool>("IsFactoryPreset")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasColumnName("is_factory_preset")
                        .HasDefaultValue(true);

                    b.Property<bool?>("IsProtrusionVisible")
                        .HasColumnType("boolean")
                        .HasColumnName("is_protrusion_visible");

                    b.Property<bool>("IsServiceType")
                        .HasColumnType("boolean")
                        .HasColumnName("is_service_type");

                    b.Property<DateTime>("LastModifiedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("last_modified_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("LastModifiedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("last_modified_by");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("name");

                    b.Property<PlateColor?>("PlateColor")
                        .HasColumnType("plate_type_plate_color_enum")
                        .HasColumnName("plate_color");

                    b.Property<double?>("WellDepth")
                        .HasColumnType("double precision")
                        .HasColumnName("well_depth");

                    b.Property<double?>("WellDiameterBottom")
                        .HasColumnType("double precision")
                        .HasColumnName("well_diameter_bottom");

                    b.Property<double?>("WellDiameterTop")
                        .HasColumnType("double precision")
                        .HasColumnName("well_diameter_top");

                    b.Property<WellShapeBottom>("WellShapeBottom")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("plate_type_well_shape_bottom_enum")
                        .HasColumnName("well_shape_bottom")
                        .HasDefaultValue(WellShapeBottom.U_BOTTOM);

                    b.Property<WellShapeTop>("WellShapeTop")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("plate_type_well_shape_top_enum")
                        .HasColumnName("well_shape_top")
                        .HasDefaultValue(WellShapeTop.ROUND);

                    b.Property<double>("WellSpacing")
                        .HasColumnType("double precision")
                        .HasColumnName("well_spacing");

                    b.Property<int>("WellVolume")
                        .HasColumnType("integer")
                        .HasColumnName("well_volume");

                    b.Property<int>("WellsX")
                        .HasColumnType("integer")
                        .HasColumnName("wellsX");

                    b.Property<int>("WellsY")
                        .HasColumnType("integer")
                        .HasColumnName("wellsY");

                    b.HasKey("Guid");

                    b.ToTable("plate_type");
                });

            modelBuilder.Entity("BRITELIX.Entities.Protocol", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id")
                        .HasDefaultValueSql("uuid_generate_v4()");

                    b.Property<Guid>("Version")
                        .HasColumnType("uuid")
                        .HasColumnName("version");

                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("CreatedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("created_by");

                    b.Property<DateTime?>("DeletedAt")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<string>("DeletedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("deleted_by");

                    b.Property<string>("Description")
                        .HasColumnType("text")
                        .HasColumnName("description");

                    b.Property<bool>("IsCurrent")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasColumnName("is_current")
                        .HasDefaultValue(true);

                    b.Property<DateTime>("LastModifiedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp")
                        .HasColumnName("last_modified_at")
                        .HasDefaultValueSql("now()");

                    b.Property<string>("LastModifiedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("last_modified_by");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("varchar(50)")
                        .HasColumnName("name");

                    b.Property<int>("PlateFormat")
                        .HasColumnType("integer")
                        .HasColumnName("plate_format");

                    b.Property<Guid?>("PlateTypeId")
                        .HasColumnType("uuid")
                        .HasColumnName("plate_type");

                    b.HasKey("Id", "Version");

                    b.HasIndex("DeletedAt")
                        .HasDatabaseName("IX_protocol_deletedAt");

                    b.HasIndex("IsCurrent")
                        .HasDatabaseName("IX_protocol_is_current");

                    b.HasIndex("Name")
                        .HasDatabaseName("IX_protocol_name");

                    b.HasIndex("PlateTypeId");

                    b.ToTable("protocol");
                });

            modelBuilder.Entity("BRITELIX.Entities.ProtocolsPlateMaps", b =>
                {
                    b.Property<Guid>("ProtocolId")
                        .HasColumnType("uuid")
                        .HasColumnName("protocol_id");

                    b.Property<Guid>("ProtocolVersion")
                        .HasColumnType("uuid")
                        .HasColumnName("protocol_version");

                    b.Property<Guid>("PlateMapId")
                        .HasColumnType("uuid")
                        .HasColumnName("plate_map_id");

                    b.HasKey("ProtocolId", "ProtocolVersion", "PlateMapId");

                    b.HasIndex("PlateMapId");

                    b.ToTable("protocols_plate_maps");
                });

            modelBuilder.Entity("BRITELIX.Entities.SampleGroup", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id")
                        .HasDefaultValueSql("uuid_generate_v4()");

                    b.Property<bool>("CanIndex")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasColumnName("can_index")
                        .HasDefaultValue(false);

                    b.Property<string>("Color")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("color");

                    b.Property<double?>("Concentration")
                        .HasColumnType("double precision")
                        .HasColumnName("concentration");

                    b.Property<ConcentrationUnit?>("ConcentrationUnits")
                        .HasColumnType("sample_group_concentration_units_enum")
                        .HasColumnName("concentration_units");

                    b.Property<bool>("IsIndexed")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasColumnName("is_indexed")
                        .HasDefaultValue(false);

                    b.Property<bool>("IsPredefined")
                        .HasColumnType("boolean")
                        .HasColumnName("is_predefined");

                    b.Property<string>("Label")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("label");

                    b.Property<Guid?>("PlateMapId")
                        .HasColumnType("uuid")
                        .HasColumnName("plate_map_id");

                    b.Property<string>("Prefix")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("prefix");

                    b.Property<int?>("SampleIndex")
                        .HasColumnType("integer")
                        .HasColumnName("sample_index");

                    b.Property<SampleType>("Type")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("sample_group_type_enum")
                        .HasColumnName("type")
                        .HasDefaultValue(SampleType.Undefined);

                    b.HasKey("Id");

                    b.HasIndex("PlateMapId");

                    b.ToTable("sample_group");
                });

            modelBuilder.Entity("BRITELIX.Entities.Screen", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id")
                        .HasDefaultValueSql("nextval('screen_id_seq')");

                    b.Property<bool?>("CanContinue")
                        .HasColumnType("boolean")
                        .HasColumnName("can_continue");

                    b.Property<string>("Comments")
                        .IsRequired()
                        .HasColumnType("text")
                        .HasColumnName("comments");

                    b.Property<string>("CreatedBy")
                        .HasColumnType("varchar")
                        .HasColumnName("created_by");

                    b.Property<string>("DeviceSerialNumber")
                        .HasColumnType("varchar")
                        .HasColumnName("device_serial_number");

                    b.Property<DateTime?>("EndedAt")
                        .HasColumnType("timestamp")
                        .HasColumnName("ended_at");

                    b.Property<int?>("LastStep")
                        .HasColumnType("integer")
                        .HasColumnName("last_step");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("name");

                    b.Property<Guid?>("ProtocolId")
                        .HasColumnType("uuid")
                        .HasColumnName("protocol_id");

                    b.Property<Guid?>("ProtocolVersion")
                        .HasColumnType("uuid")
                        .HasColumnName("protocol_version");

                    b.Property<ScreenState>("ScreenState")
                        .HasColumnType("screen_screen_state_enum")
                        .HasColumnName("screen_state");

                    b.Property<DateTime?>("StackerStartAt")
                        .HasColumnType("timestamp")
                        .HasColumnName("stacker_started_at");

                    b.Property<List<DateTime>>("StartTimes")
                        .IsRequired()
                        .HasColumnType("timestamp[]")
                        .HasColumnName("start_times");

                    b.Property<DateTime?>("StartedAt")
                        .HasColumnType("timestamp")
                        .HasColumnName("started_at");

                    b.HasKey("Id");

                    b.HasIndex("CreatedBy");

                    b.HasIndex("Name")
                        .HasDatabaseName("IX_screen_name");

                    b.HasIndex("ProtocolId", "ProtocolVersion");

                    b.ToTable("screen");
                });

            modelBuilder.Entity("BRITELIX.Entities.User", b =>
                {
                    b.Property<string>("Sub")
                        .HasColumnType("varchar")
                        .HasColumnName("sub");

                    b.Property<string>("BirthDate")
                        .HasColumnType("varchar")
                        .HasColumnName("birthdate");

                    b.Property<string>("Email")
                        .HasColumnType("varchar")
                        .HasColumnName("email");

                    b.Property<bool?>("Email_Verified")
                        .HasColumnType("boolean")
                        .HasColumnName("email_verified");

                    b.Property<string>("Family_Name")
                        .HasColumnType("varchar")
                        .HasColumnName("family_name");

                    b.Property<string>("Gender")
                        .HasColumnType("varchar")
                        .HasColumnName("gender");

                    b.Property<string>("Given_Name")
                        .HasColumnType("varchar")
                        .HasColumnName("given_name");

                    b.Property<string>("Locale")
                        .HasColumnType("varchar")
                        .HasColumnName("locale");

                    b.Property<string>("Middle_Name")
                        .HasColumnType("varchar")
                        .HasColumnName("middle_name");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("varchar")
                        .HasColumnName("name");

                    b.Property<string>("Nickname")
                        .HasColumnType("varchar")
                        .HasColumnName("nickname");

                    b.Property<string>("Password")
                        .HasColumnType("varchar")
                        .HasColumnName("password");

                    b.Property<string>("Phone_Number")
                        .HasColumnType("varchar")
                        .HasColumnName("phone_number");

                    b.Property<bool?>("Phone_Number_Verified")
                        .HasColumnType("boolean")
                        .HasColumnName("phone_number_verified");

                    b.Property<string>("Picture")
                        .HasColumnType("varchar")
                        .HasColumnName("picture");

                    b.Property<string>("Preferred_Username")
                        .HasColumnType("varchar")
                        .HasColumnName("preferred_username");

                    b.Property<string>("Profile")
                        .HasColumnType("varchar")
                        .HasColumnName("profile");

                    b.Property<DateTime?>("Updated_At")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<string>("Website")
                        .HasColumnType("varchar")
                        .HasColumnName("website");

                    b.Property<string>("ZoneInfo")
                        .HasColumnType("varchar")
                        .HasColumnName("zoneinfo");

                    b.HasKey("Sub");

                    b.ToTable("user");
                });

            modelBuilder.Entity("BRITELIX.Entities.WellMeasurement", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id")
                        .HasDefaultValueSql("nextval('well_measurement_id_seq')");

                    b.Property<OperationResultDiscDto>("Disc")
                        .HasColumnType("json")
                        .HasColumnName("disc");

                    b.Property<int>("Iteration")
                        .HasColumnType("integer")
                        .HasColumnName("iteration");

                    b.Property<int>("OperationId")
                        .HasColumnType("integer")
                        .HasColumnName("operation_id");

                    b.Property<string>("Result")
                        .IsRequired()
                        .HasColumnType("json")
                        .HasColumnName("result");

                    b.Property<int?>("ScanX")
                        .HasColumnType("integer")
                        .HasColumnName("scanX");

                    b.Property<int?>("ScanY")
                        .HasColumnType("integer")
                        .HasColumnName("scanY");

                    b.Property<int>("ScreenId")
                        .HasColumnType("integer")
                        .HasColumnName("screen_id");

                    b.Property<double?>("SignalRef")
                        .HasColumnType("double precision")
                        .HasColumnName("signal_ref");

                    b.Property<DateTime>("TimeStamp")
                        .HasColumnType("timestamp without time zone")
                        .HasColumnName("timestamp");

                    b.Property<int>("WellX")
                        .HasColumnType("integer")
                        .HasColumnName("wellX");

                    b.Property<int>("WellY")
                        .HasColumnType("integer")
                        .HasColumnName("wellY");

                    b.HasKey("Id");

                    b.HasIndex("ScreenId");

                    b.ToTable("well_measurement");
                });

            modelBuilder.Entity("BRITELIX.Entities.AutoExport", b =>
                {
                    b.HasOne("BRITELIX.Entities.Protocol", "Protocol")
                        .WithMany("AutoExports")
                        .HasForeignKey("ProtocolId", "ProtocolVersion")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Protocol");
                });

            modelBuilder.Entity("BRITELIX.Entities.Calculation", b =>
                {
                    b.HasOne("BRITELIX.Entities.Protocol", "Protocol")
                        .WithMany("Calculations")
                        .HasForeignKey("ProtocolId", "ProtocolVersion")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Protocol");
                });

            modelBuilder.Entity("BRITELIX.Entities.IterationData", b =>
                {
                    b.HasOne("BRITELIX.Entities.Operation", "Operation")
                        .WithMany("IterationDatas")
                        .HasForeignKey("OperationId");

                    b.HasOne("BRITELIX.Entities.Screen", null)
                        .WithMany("CurrentIterationData")
                        .HasForeignKey("ScreenId");

                    b.Navigation("Operation");
                });

            modelBuilder.Entity("BRITELIX.Entities.Operation", b =>
                {
                    b.HasOne("BRITELIX.Entities.Operation", "Parent")
                        .WithMany("Children")
                        .HasForeignKey("ParentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .HasConstraintName("kinetic_parent_id");

                    b.HasOne("BRITELIX.Entities.Protocol", "Protocol")
                        .WithMany("Operations")
                        .HasForeignKey("ProtocolId", "ProtocolVersion")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Parent");

                    b.Navigation("Protocol");
                });

            modelBuilder.Entity("BRITELIX.Entities.PlateMap", b =>
                {
                    b.HasOne("BRITELIX.Entities.PlateType", "PlateType")
                        .WithMany()
                        .HasForeignKey("PlateTypeId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("PlateType");
                });

            modelBuilder.Entity("BRITELIX.Entities.Protocol", b =>
                {
                    b.HasOne("BRITELIX.Entities.PlateType", "PlateType")
                        .WithMany("Protocols")
                        .HasForeignKey("PlateTypeId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("PlateType");
                });

            modelBuilder.Entity("BRITELIX.Entities.ProtocolsPlateMaps", b =>
                {
                    b.HasOne("BRITELIX.Entities.PlateMap", "PlateMap")
                        .WithMany("ProtocolsPlateMaps")
                        .HasForeignKey("PlateMapId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("BRITELIX.Entities.Protocol", "Protocol")
                        .WithMany("ProtocolsPlateMaps")
                        .HasForeignKey("ProtocolId", "ProtocolVersion")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("PlateMap");

                    b.Navigation("Protocol");
                });

            modelBuilder.Entity("BRITELIX.Entities.SampleGroup", b =>
                {
                    b.HasOne("BRITELIX.Entities.PlateMap", "PlateMap")
                        .WithMany("DefinedSampleGroups")
                        .HasForeignKey("PlateMapId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("PlateMap");
                });

            modelBuilder.Entity("BRITELIX.Entities.Screen", b =>
                {
                    b.HasOne("BRITELIX.Entities.User", "User")
                        .WithMany("Screens")
                        .HasForeignKey("CreatedBy")
                        .OnDelete(DeleteBehavior.NoAction)
                        .HasConstraintName("FK_screen_protocol_created_by");

                    b.HasOne("BRITELIX.Entities.Protocol", "Protocol")
                        .WithMany("Screens")
                        .HasForeignKey("ProtocolId", "ProtocolVersion");

                    b.Navigation("Protocol");

                    b.Navigation("User");
                });

            modelBuilder.Entity("BRITELIX.Entities.WellMeasurement", b =>
                {
                    b.HasOne("BRITELIX.Entities.Screen", null)
                        .WithMany("WellMeasurements")
                        .HasForeignKey("ScreenId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("BRITELIX.Entities.Operation", b =>
                {
                    b.Navigation("Children");

                    b.Navigation("IterationDatas");
                });

            modelBuilder.Entity("BRITELIX.Entities.PlateMap", b =>
                {
                    b.Navigation("DefinedSampleGroups");

                    b.Navigation("ProtocolsPlateMaps");
                });

            modelBuilder.Entity("BRITELIX.Entities.PlateType", b =>
                {
                    b.Navigation("Protocols");
                });

            modelBuilder.Entity("BRITELIX.Entities.Protocol", b =>
                {
                    b.Navigation("AutoExports");

                    b.Navigation("Calculations");

                    b.Navigation("Operations");

                    b.Navigation("ProtocolsPlateMaps");

                    b.Navigation("Screens");
                });

            modelBuilder.Entity("BRITELIX.Entities.Screen", b =>
                {
                    b.Navigation("CurrentIterationData");

                    b.Navigation("WellMeasurements");
                });

            modelBuilder.Entity("BRITELIX.Entities.User", b =>
                {
                    b.Navigation("Screens");
                });
#pragma warning restore 612, 618
        }
    }
}
