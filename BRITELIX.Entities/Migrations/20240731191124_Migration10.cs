/*
 * Builds the whole PostgreSQL schema for ProtocolDBContext in one Up pass run by EF Core's
 * migrator. It first declares the enum types and the uuid-ossp extension on the database, then
 * creates three integer sequences, then the tables, and finally the secondary indexes. The order
 * matters: enum types and the extension must exist before any column typed with them or defaulting
 * to uuid_generate_v4(), each sequence must exist before the nextval default that names it, and
 * each principal table must exist before any table whose foreign key points at it. Protocols are
 * keyed by (id, version), so every table that refers to a protocol carries both columns and a
 * two-column foreign key. Most foreign keys keep the default no-action delete rule, while
 * operation parents, plate-map join rows and well measurements cascade.
 */
using System;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.EnumTypes;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BRITELIX.Entities.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtocolDBContext))]
    [Migration("20240731191124_Migration1.0")]
    public partial class Migration10 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each Npgsql:Enum annotation becomes a PostgreSQL enum type whose labels are the
            // comma-separated list, in the order written. PostgreSQL compares and sorts enum
            // values by that declared order, so reordering labels changes comparisons and ORDER BY
            // results. Labels are case-sensitive ("mL", "dataOnly") and must match what the Npgsql
            // enum mapping writes for the CLR types. Three types share the same measurement list,
            // but they stay distinct types, so a value of one cannot go into another's column
            // without a cast. The uuid-ossp extension supplies uuid_generate_v4(), which is the
            // default for the uuid id columns below.
            migrationBuilder.AlterDatabase()
                .Annotation("Npgsql:Enum:auto_export_delimiter_enum", "comma,tab,semicolon,space")
                .Annotation("Npgsql:Enum:auto_export_filename_parameters_enum", "timestamp,device_id,measurement_date,measurement_id,protocol_name,protocol_id,username")
                .Annotation("Npgsql:Enum:auto_export_format_enum", "csv,txt,json,xml,kal")
                .Annotation("Npgsql:Enum:auto_export_layout_type_enum", "standard,dataOnly")
                .Annotation("Npgsql:Enum:auto_export_type_enum", "plate,list,list_collapse")
                .Annotation("Npgsql:Enum:calculation_type_enum", "basic,blank,statistic,standard_curve")
                .Annotation("Npgsql:Enum:mirror_use_with_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .Annotation("Npgsql:Enum:operation_type_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .Annotation("Npgsql:Enum:optical_filter_origin_enum", "factory_preset,user_defined,custom")
                .Annotation("Npgsql:Enum:optical_filter_polarization_enum", "none,p,s")
                .Annotation("Npgsql:Enum:optical_filter_supported_measurements_enum", "abf,abs_mono,abs,alpha,alpha_ht,custom,delay,dispense,fi,fi_mono,fp,plate_kinetic,well_kinetic,lum,lum_mono,lum_enhanced,lum_ultra,shake,stacker,stop,temperature,trf_lamp,trf_laser,undefined,upcon")
                .Annotation("Npgsql:Enum:plate_type_plate_color_enum", "black,white,light_grey,clear,other")
                .Annotation("Npgsql:Enum:plate_type_well_shape_bottom_enum", "f_bottom,v_bottom,u_bottom,c_bottom")
                .Annotation("Npgsql:Enum:plate_type_well_shape_top_enum", "round,square")
                .Annotation("Npgsql:Enum:sample_group_concentration_units_enum", "mL,µL")
                .Annotation("Npgsql:Enum:sample_group_fill_direction_enum", "rows_lrtb,rows_rltb,rows_lrbt,rows_rlbt,columns_tblr,columns_tbrl,columns_btlr,columns_btrl")
                .Annotation("Npgsql:Enum:sample_group_type_enum", "none,blank,undefined,control,standard,unknown")
                .Annotation("Npgsql:Enum:screen_screen_state_enum", "1,2,3,4,5,6")
                .Annotation("Npgsql:PostgresExtension:uuid-ossp", ",,");

            // A sequence created with no options starts at 1 and steps by 1. operation.id draws
            // from this one through its nextval default, so an insert that omits id gets the next
            // number. The sequence has to exist before the operation table, because the column
            // default names it.
            migrationBuilder.CreateSequence<int>(
                name: "operation_id_seq");

            // Feeds screen.id through a nextval default. It must be created before the screen
            // table for the same reason as the operation sequence.
            migrationBuilder.CreateSequence<int>(
                name: "screen_id_seq");

            // Feeds well_measurement.id. Ids only move forward; a rolled-back insert still
            // consumes a value, so gaps in the ids are normal.
            migrationBuilder.CreateSequence<int>(
                name: "well_measurement_id_seq");

            // Keyed by the text subject identifier sub, so a second row with the same sub is
            // rejected. Compared with user, this table requires email and password and adds a role
            // column. No foreign key in this schema points at login. "timestamp without time zone"
            // is the same PostgreSQL type as the plain "timestamp" used elsewhere.
            migrationBuilder.CreateTable(
                name: "login",
                columns: table => new
                {
                    sub = table.Column<string>(type: "varchar", nullable: false),
                    birthdate = table.Column<string>(type: "varchar", nullable: true),
                    email = table.Column<string>(type: "varchar", nullable: false),
                    email_verified = table.Column<bool>(type: "boolean", nullable: true),
                    family_name = table.Column<string>(type: "varchar", nullable: true),
                    gender = table.Column<string>(type: "varchar", nullable: true),
                    given_name = table.Column<string>(type: "varchar", nullable: true),
                    locale = table.Column<string>(type: "varchar", nullable: true),
                    middle_name = table.Column<string>(type: "varchar", nullable: true),
                    name = table.Column<string>(type: "varchar", nullable: false),
                    nickname = table.Column<string>(type: "varchar", nullable: true),
                    password = table.Column<string>(type: "varchar", nullable: false),
                    phone_number = table.Column<string>(type: "varchar", nullable: true),
                    phone_number_verified = table.Column<bool>(type: "boolean", nullable: true),
                    picture = table.Column<string>(type: "varchar", nullable: true),
                    preferred_username = table.Column<string>(type: "varchar", nullable: true),
                    profile = table.Column<string>(type: "varchar", nullable: true),
                    role = table.Column<string>(type: "varchar", nullable: true),
                    updated_at = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    website = table.Column<string>(type: "varchar", nullable: true),
                    zoneinfo = table.Column<string>(type: "varchar", nullable: true)
                },
                constraints: table =>
                {
                    // The varchar key has no length limit. Lookups by sub use the primary-key
                    // index that this constraint creates.
                    table.PrimaryKey("PK_login", x => x.sub);
                });

            // Rows get their id from uuid_generate_v4() when the insert leaves it out. The four
            // reflect/transmit bounds are required integers, and name is the only required text.
            // use_with is a nullable array of mirror_use_with_enum, so NULL and an empty array
            // '{}' are different stored values, and a filter using ANY or @> has to deal with
            // both.
            migrationBuilder.CreateTable(
                name: "mirror",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "uuid_generate_v4()"),
                    barcode = table.Column<string>(type: "varchar", nullable: true),
                    comments = table.Column<string>(type: "text", nullable: true),
                    cut_off_wavelength = table.Column<int>(type: "integer", nullable: true),
                    cut_on_wavelength = table.Column<int>(type: "integer", nullable: true),
                    description = table.Column<string>(type: "text", nullable: true),
                    is_bias = table.Column<bool>(type: "boolean", nullable: true),
                    is_bottom = table.Column<bool>(type: "boolean", nullable: true),
                    is_dual = table.Column<bool>(type: "boolean", nullable: true),
                    name = table.Column<string>(type: "varchar", nullable: false),
                    reflect_lower_wavelength = table.Column<int>(type: "integer", nullable: false),
                    reflect_upper_wavelength = table.Column<int>(type: "integer", nullable: false),
                    slot = table.Column<int>(type: "integer", nullable: true),
                    transmit_lower_wavelength = table.Column<int>(type: "integer", nullable: false),
                    transmit_upper_wavelength = table.Column<int>(type: "integer", nullable: false),
                    use_with = table.Column<MirrorUseWith[]>(type: "mirror_use_with_enum[]", nullable: true)
                },
                constraints: table =>
                {
                    // No foreign key in this file targets mirror, so its rows can be deleted
                    // freely.
                    table.PrimaryKey("PK_mirror", x => x.id);
                });

            // Holds one json document of measurements per screen and operation name. The table has
            // no surrogate id and no foreign key, so screen_id is not checked against screen, and
            // deleting a screen leaves these rows in place.
            migrationBuilder.CreateTable(
                name: "operation_results",
                columns: table => new
                {
                    screen_id = table.Column<int>(type: "integer", nullable: false),
                    operation_name = table.Column<string>(type: "varchar", nullable: false),
                    measurements = table.Column<string>(type: "json", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows one row per (screen_id, operation_name); a second
                    // insert for the same pair fails, so later results for that pair have to
                    // update the existing row.
                    table.PrimaryKey("PK_operation_results", x => new { x.screen_id, x.operation_name });
                });

            // barcode, central_wavelength, name, supported_measurements and both audit user
            // columns are required. created_by and last_modified_by have no default, so every
            // insert must supply them, while the timestamps default to now(). A column default
            // applies only when an INSERT omits the column, so an UPDATE does not refresh
            // last_modified_at unless the writer sets it. origin falls back to the factory-preset
            // label when it is omitted.
            migrationBuilder.CreateTable(
                name: "optical_filter",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "uuid_generate_v4()"),
                    bandwidth = table.Column<int>(type: "integer", nullable: true),
                    barcode = table.Column<string>(type: "varchar", nullable: false),
                    central_wavelength = table.Column<int>(type: "integer", nullable: false),
                    created_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    created_by = table.Column<string>(type: "varchar", nullable: false),
                    description = table.Column<string>(type: "varchar", nullable: true),
                    last_modified_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    last_modified_by = table.Column<string>(type: "varchar", nullable: false),
                    name = table.Column<string>(type: "varchar", nullable: false),
                    origin = table.Column<OpticsOrigin>(type: "optical_filter_origin_enum", nullable: false, defaultValue: OpticsOrigin.FACTORY_PRESET),
                    polarization = table.Column<PolarizationType>(type: "optical_filter_polarization_enum", nullable: true),
                    supported_measurements = table.Column<OpticalFilterSupportedMeasurements[]>(type: "optical_filter_supported_measurements_enum[]", nullable: false),
                    transmittance = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    // The uuid id is the only key; barcode carries no uniqueness rule, so two
                    // filters may share one.
                    table.PrimaryKey("PK_optical_filter", x => x.id);
                });

            // Only the grid size (wellsX, wellsY), well_spacing, well_volume, name and the two
            // well-shape columns are required; all corner and dimension measurements may be NULL.
            // is_factory_preset defaults to true, so an insert that omits it marks the row as a
            // factory preset. Omitted well shapes default to the U-bottom and round labels.
            migrationBuilder.CreateTable(
                name: "plate_type",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "uuid_generate_v4()"),
                    corner_well_1X = table.Column<double>(type: "double precision", nullable: true),
                    corner_well_1Y = table.Column<double>(type: "double precision", nullable: true),
                    corner_well_2X = table.Column<double>(type: "double precision", nullable: true),
                    corner_well_2Y = table.Column<double>(type: "double precision", nullable: true),
                    corner_well_3X = table.Column<double>(type: "double precision", nullable: true),
                    corner_well_3Y = table.Column<double>(type: "double precision", nullable: true),
                    corner_well_4X = table.Column<double>(type: "double precision", nullable: true),
                    corner_well_4Y = table.Column<double>(type: "double precision", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    created_by = table.Column<string>(type: "varchar", nullable: true),
                    flange_height = table.Column<double>(type: "double precision", nullable: true),
                    height = table.Column<double>(type: "double precision", nullable: true),
                    is_factory_preset = table.Column<bool>(type: "boolean", nullable: false, defaultValue: true),
                    is_protrusion_visible = table.Column<bool>(type: "boolean", nullable: true),
                    last_modified_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    last_modified_by = table.Column<string>(type: "varchar", nullable: true),
                    name = table.Column<string>(type: "varchar", nullable: false),
                    plate_color = table.Column<PlateColor>(type: "plate_type_plate_color_enum", nullable: true),
                    well_depth = table.Column<double>(type: "double precision", nullable: true),
                    well_diameter_bottom = table.Column<double>(type: "double precision", nullable: true),
                    well_diameter_top = table.Column<double>(type: "double precision", nullable: true),
                    well_shape_bottom = table.Column<WellShapeBottom>(type: "plate_type_well_shape_bottom_enum", nullable: false, defaultValue: WellShapeBottom.U_BOTTOM),
                    well_shape_top = table.Column<WellShapeTop>(type: "plate_type_well_shape_top_enum", nullable: false, defaultValue: WellShapeTop.ROUND),
                    well_spacing = table.Column<double>(type: "double precision", nullable: false),
                    well_volume = table.Column<int>(type: "integer", nullable: false),
                    wellsX = table.Column<int>(type: "integer", nullable: false),
                    wellsY = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // plate_map and protocol both reference this key, so the table is created
                    // before either of them.
                    table.PrimaryKey("PK_plate_type", x => x.id);
                });

            // Has the same profile columns as login, but email and password are optional here and
            // there is no role column. It is the target of screen.created_by, so it must exist
            // before the screen table.
            migrationBuilder.CreateTable(
                name: "user",
                columns: table => new
                {
                    sub = table.Column<string>(type: "varchar", nullable: false),
                    birthdate = table.Column<string>(type: "varchar", nullable: true),
                    email = table.Column<string>(type: "varchar", nullable: true),
                    email_verified = table.Column<bool>(type: "boolean", nullable: true),
                    family_name = table.Column<string>(type: "varchar", nullable: true),
                    gender = table.Column<string>(type: "varchar", nullable: true),
                    given_name = table.Column<string>(type: "varchar", nullable: true),
                    locale = table.Column<string>(type: "varchar", nullable: true),
                    middle_name = table.Column<string>(type: "varchar", nullable: true),
                    name = table.Column<string>(type: "varchar", nullable: false),
                    nickname = table.Column<string>(type: "varchar", nullable: true),
                    password = table.Column<string>(type: "varchar", nullable: true),
                    phone_number = table.Column<string>(type: "varchar", nullable: true),
                    phone_number_verified = table.Column<bool>(type: "boolean", nullable: true),
                    picture = table.Column<string>(type: "varchar", nullable: true),
                    preferred_username = table.Column<string>(type: "varchar", nullable: true),
                    profile = table.Column<string>(type: "varchar", nullable: true),
                    updated_at = table.Column<DateTime>(type: "timestamp", nullable: true),
                    website = table.Column<string>(type: "varchar", nullable: true),
                    zoneinfo = table.Column<string>(type: "varchar", nullable: true)
                },
                constraints: table =>
                {
                    // The text key sub is what screen.created_by must match exactly, including
                    // case.
                    table.PrimaryKey("PK_user", x => x.sub);
                });

            // map is jsonb, which is stored parsed, drops duplicate object keys and supports
            // containment operators and GIN indexing. target_format is json, which keeps the text
            // exactly as written and has no equality operator, so it cannot appear in DISTINCT or
            // GROUP BY. created_by and last_modified_by are required and have no default.
            migrationBuilder.CreateTable(
                name: "plate_map",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "uuid_generate_v4()"),
                    plate_type_id = table.Column<Guid>(type: "uuid", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    created_by = table.Column<string>(type: "varchar", nullable: false),
                    description = table.Column<string>(type: "varchar", nullable: true),
                    last_modified_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    last_modified_by = table.Column<string>(type: "varchar", nullable: false),
                    map = table.Column<string>(type: "jsonb", nullable: false),
                    name = table.Column<string>(type: "varchar", nullable: true),
                    target_format = table.Column<string>(type: "json", nullable: false)
                },
                constraints: table =>
                {
                    // Keyed only by the generated uuid; name is optional and not unique.
                    table.PrimaryKey("PK_plate_map", x => x.id);
                    // No onDelete is given, so the rule is no action: deleting a plate_type still
                    // referenced here fails. A NULL plate_type_id is allowed and is not checked.
                    table.ForeignKey(
                        name: "FK_plate_map_plate_type_plate_type_id",
                        column: x => x.plate_type_id,
                        principalTable: "plate_type",
                        principalColumn: "id");
                });

            // A protocol is identified by id plus version. id defaults to a new uuid, but version
            // has no default and must be supplied, so one id can carry many versions as separate
            // rows. name is capped at 50 characters, and a longer value raises an error rather
            // than being cut short. is_current defaults to true, and the plain index on it does
            // not stop several versions of one id from all being true. deleted_at and deleted_by
            // are nullable, and setting them does not remove the row.
            migrationBuilder.CreateTable(
                name: "protocol",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "uuid_generate_v4()"),
                    version = table.Column<Guid>(type: "uuid", nullable: false),
                    plate_type = table.Column<Guid>(type: "uuid", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    created_by = table.Column<string>(type: "varchar", nullable: false),
                    deleted_at = table.Column<DateTime>(type: "timestamp", nullable: true),
                    deleted_by = table.Column<string>(type: "varchar", nullable: true),
                    description = table.Column<string>(type: "text", nullable: true),
                    is_current = table.Column<bool>(type: "boolean", nullable: false, defaultValue: true),
                    last_modified_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    last_modified_by = table.Column<string>(type: "varchar", nullable: false),
                    name = table.Column<string>(type: "varchar(50)", nullable: false),
                    plate_format = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Example: (A, V1) and (A, V2) are two distinct rows, but inserting (A, V1) a
                    // second time violates this key. Every table that refers to protocol has to
                    // carry both columns.
                    table.PrimaryKey("PK_protocol", x => new { x.id, x.version });
                    // The column is named plate_type but holds a plate_type id. With no onDelete
                    // it takes no action, so a plate type used by any protocol version cannot be
                    // deleted.
                    table.ForeignKey(
                        name: "FK_protocol_plate_type_plate_type",
                        column: x => x.plate_type,
                        principalTable: "plate_type",
                        principalColumn: "id");
                });

            // can_index and is_indexed default to false and type defaults to the Undefined label.
            // is_predefined has no default, so every insert must set it. color, label and prefix
            // are required text. concentration and its unit are independent nullable columns, so a
            // value can be stored without a unit.
            migrationBuilder.CreateTable(
                name: "sample_group",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "uuid_generate_v4()"),
                    plate_map_id = table.Column<Guid>(type: "uuid", nullable: true),
                    can_index = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    color = table.Column<string>(type: "varchar", nullable: false),
                    concentration = table.Column<double>(type: "double precision", nullable: true),
                    concentration_units = table.Column<ConcentrationUnit>(type: "sample_group_concentration_units_enum", nullable: true),
                    is_indexed = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    is_predefined = table.Column<bool>(type: "boolean", nullable: false),
                    label = table.Column<string>(type: "varchar", nullable: false),
                    prefix = table.Column<string>(type: "varchar", nullable: false),
                    sample_index = table.Column<int>(type: "integer", nullable: true),
                    type = table.Column<SampleType>(type: "sample_group_type_enum", nullable: false, defaultValue: SampleType.Undefined)
                },
                constraints: table =>
                {
                    // Sample groups are keyed by uuid alone; label and prefix may repeat within
                    // one plate map.
                    table.PrimaryKey("PK_sample_group", x => x.id);
                    // No action on delete: a plate map that still owns sample groups cannot be
                    // deleted. Its join rows in protocols_plate_maps would cascade, but these rows
                    // block the whole statement.
                    table.ForeignKey(
                        name: "FK_sample_group_plate_map_plate_map_id",
                        column: x => x.plate_map_id,
                        principalTable: "plate_map",
                        principalColumn: "id");
                });

            // Both protocol columns are nullable, so an export can exist unattached.
            // filename_parameters is a required enum array; an empty array '{}' satisfies NOT
            // NULL. When omitted, format, layout_type and type fall back to the CSV, STANDARD and
            // LIST labels. delimiter is nullable with no default.
            migrationBuilder.CreateTable(
                name: "auto_export",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "uuid_generate_v4()"),
                    protocol_id = table.Column<Guid>(type: "uuid", nullable: true),
                    protocol_version = table.Column<Guid>(type: "uuid", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    created_by = table.Column<string>(type: "varchar", nullable: true),
                    delimiter = table.Column<Delimiter>(type: "auto_export_delimiter_enum", nullable: true),
                    filepath = table.Column<string>(type: "varchar", nullable: false),
                    filename = table.Column<string>(type: "varchar", nullable: false),
                    filename_parameters = table.Column<FileParameters[]>(type: "auto_export_filename_parameters_enum[]", nullable: false),
                    format = table.Column<ExportFormat>(type: "auto_export_format_enum", nullable: false, defaultValue: ExportFormat.CSV),
                    last_modified_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    last_modified_by = table.Column<string>(type: "varchar", nullable: true),
                    layout_type = table.Column<ExportLayoutType>(type: "auto_export_layout_type_enum", nullable: false, defaultValue: ExportLayoutType.STANDARD),
                    type = table.Column<ExportType>(type: "auto_export_type_enum", nullable: false, defaultValue: ExportType.LIST)
                },
                constraints: table =>
                {
                    // Keyed by its own uuid, so one protocol version can own any number of export
                    // rows.
                    table.PrimaryKey("PK_auto_export", x => x.id);
                    // Under PostgreSQL's default MATCH SIMPLE rule, a composite foreign key is not
                    // checked if either column is NULL. Example: protocol_id = A with
                    // protocol_version NULL is accepted even when no protocol A exists. When both
                    // are set, the pair must match a protocol row, and that protocol version
                    // cannot be deleted while the export refers to it.
                    table.ForeignKey(
                        name: "FK_auto_export_protocol_protocol_id_protocol_version",
                        columns: x => new { x.protocol_id, x.protocol_version },
                        principalTable: "protocol",
                        principalColumns: new[] { "id", "version" });
                });

            // Unlike most tables here, created_at and last_modified_at are nullable and have no
            // now() default, so they stay NULL unless the writer fills them. ordinal,
            // display_name, type, the json attributes and the text parameters are required.
            // parameters is plain text, so the database does not check it as JSON.
            migrationBuilder.CreateTable(
                name: "calculation",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "uuid_generate_v4()"),
                    protocol_id = table.Column<Guid>(type: "uuid", nullable: true),
                    protocol_version = table.Column<Guid>(type: "uuid", nullable: true),
                    attributes = table.Column<string>(type: "json", nullable: false),
                    created_at = table.Column<DateTime>(type: "timestamp", nullable: true),
                    created_by = table.Column<string>(type: "varchar", nullable: true),
                    display_name = table.Column<string>(type: "varchar", nullable: false),
                    last_modified_at = table.Column<DateTime>(type: "timestamp", nullable: true),
                    last_modified_by = table.Column<string>(type: "varchar", nullable: true),
                    ordinal = table.Column<int>(type: "integer", nullable: false),
                    parameters = table.Column<string>(type: "text", nullable: false),
                    type = table.Column<CalculationType>(type: "calculation_type_enum", nullable: false)
                },
                constraints: table =>
                {
                    // ordinal has no uniqueness rule, so two calculations of one protocol version
                    // can share a position.
                    table.PrimaryKey("PK_calculation", x => x.id);
                    // Same two-column, no-action link to protocol as auto_export. A protocol
                    // version with calculations cannot be deleted until they are removed or
                    // detached.
                    table.ForeignKey(
                        name: "FK_calculation_protocol_protocol_id_protocol_version",
                        columns: x => new { x.protocol_id, x.protocol_version },
                        principalTable: "protocol",
                        principalColumns: new[] { "id", "version" });
                });

            // id is an integer from operation_id_seq rather than a uuid. parent_id lets an
            // operation nest under another operation in the same table. name, ordinal and type are
            // required, while attributes and display_name are optional. The table must exist
            // before iteration_data, which references it.
            migrationBuilder.CreateTable(
                name: "operation",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false, defaultValueSql: "nextval('operation_id_seq')"),
                    parent_id = table.Column<int>(type: "integer", nullable: true),
                    protocol_id = table.Column<Guid>(type: "uuid", nullable: true),
                    protocol_version = table.Column<Guid>(type: "uuid", nullable: true),
                    attributes = table.Column<string>(type: "json", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    created_by = table.Column<string>(type: "varchar", nullable: true),
                    display_name = table.Column<string>(type: "text", nullable: true),
                    last_modified_at = table.Column<DateTime>(type: "timestamp", nullable: false, defaultValueSql: "now()"),
                    last_modified_by = table.Column<string>(type: "varchar", nullable: true),
                    name = table.Column<string>(type: "varchar", nullable: false),
                    ordinal = table.Column<int>(type: "integer", nullable: false),
                    type = table.Column<OperationType>(type: "operation_type_enum", nullable: false)
                },
                constraints: table =>
                {
                    // The integer id is what parent_id and iteration_data.operation_id point at.
                    table.PrimaryKey("PK_operation", x => x.id);
                    // No action on delete: removing a protocol version that still has operations
                    // fails. Operations with a NULL protocol_id or protocol_version are not
                    // checked against protocol.
                    table.ForeignKey(
                        name: "FK_operation_protocol_protocol_id_protocol_version",
                        columns: x => new { x.protocol_id, x.protocol_version },
                        principalTable: "protocol",
                        principalColumns: new[] { "id", "version" });
                    // The table references itself, and the cascade runs down the tree. Example:
                    // deleting operation 5, whose children are 6 and 7, also deletes 6, 7 and
                    // their own children. If any of those rows is named by
                    // iteration_data.operation_id, that link's no-action rule makes the whole
                    // delete fail.
                    table.ForeignKey(
                        name: "kinetic_parent_id",
                        column: x => x.parent_id,
                        principalTable: "operation",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links protocol versions to plate maps many-to-many. All three columns are required,
            // so a row always names a complete protocol key and a plate map.
            migrationBuilder.CreateTable(
                name: "protocols_plate_maps",
                columns: table => new
                {
                    protocol_id = table.Column<Guid>(type: "uuid", nullable: false),
                    protocol_version = table.Column<Guid>(type: "uuid", nullable: false),
                    plate_map_id = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // The three-column key rejects linking the same plate map to the same protocol
                    // version twice. Its index starts with protocol_id, so it serves lookups by
                    // protocol but not lookups by plate map alone.
                    table.PrimaryKey("PK_protocols_plate_maps", x => new { x.protocol_id, x.protocol_version, x.plate_map_id });
                    // Deleting a plate map removes its link rows in the same statement, though
                    // sample groups that reference the plate map can still block that delete.
                    table.ForeignKey(
                        name: "FK_protocols_plate_maps_plate_map_plate_map_id",
                        column: x => x.plate_map_id,
                        principalTable: "plate_map",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a protocol version removes its link rows, but the plate maps
                    // themselves stay.
                    table.ForeignKey(
                        name: "FK_protocols_plate_maps_protocol_protocol_id_protocol_version",
                        columns: x => new { x.protocol_id, x.protocol_version },
                        principalTable: "protocol",
                        principalColumns: new[] { "id", "version" },
                        onDelete: ReferentialAction.Cascade);
                });

            // Supports lookups by plate map alone, which the primary key index cannot serve
            // because it leads with protocol_id. It also speeds the cascade search when a plate
            // map is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_protocols_plate_maps_plate_map_id",
                table: "protocols_plate_maps",
                column: "plate_map_id");

            // id comes from screen_id_seq. comments, name, screen_state and start_times are
            // required and have no default, so every insert must supply them; an empty string or
            // empty timestamp array is enough. start_times maps a List<DateTime> to a PostgreSQL
            // timestamp array. The table is created after user and protocol because both are
            // foreign-key targets.
            migrationBuilder.CreateTable(
                name: "screen",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false, defaultValueSql: "nextval('screen_id_seq')"),
                    created_by = table.Column<string>(type: "varchar", nullable: true),
                    protocol_id = table.Column<Guid>(type: "uuid", nullable: true),
                    protocol_version = table.Column<Guid>(type: "uuid", nullable: true),
                    can_continue = table.Column<bool>(type: "boolean", nullable: true),
                    comments = table.Column<string>(type: "text", nullable: false),
                    device_serial_number = table.Column<string>(type: "varchar", nullable: true),
                    ended_at = table.Column<DateTime>(type: "timestamp", nullable: true),
                    last_step = table.Column<int>(type: "integer", nullable: true),
                    name = table.Column<string>(type: "varchar", nullable: false),
                    screen_state = table.Column<ScreenState>(type: "screen_screen_state_enum", nullable: false),
                    stacker_started_at = table.Column<DateTime>(type: "timestamp", nullable: true),
                    started_at = table.Column<DateTime>(type: "timestamp", nullable: true),
                    start_times = table.Column<List<DateTime>>(type: "timestamp[]", nullable: false)
                },
                constraints: table =>
                {
                    // Integer key referenced by iteration_data and well_measurement.
                    table.PrimaryKey("PK_screen", x => x.id);
                    // Ties created_by to user.sub with no action on delete: a screen cannot name a
                    // sub that is absent from user, and a user who still has screens cannot be
                    // deleted. A NULL created_by is allowed.
                    table.ForeignKey(
                        name: "FK_screen_protocol_created_by",
                        column: x => x.created_by,
                        principalTable: "user",
                        principalColumn: "sub");
                    // A protocol version with screens cannot be deleted. If either protocol column
                    // is NULL, the pair is not checked.
                    table.ForeignKey(
                        name: "FK_screen_protocol_protocol_id_protocol_version",
                        columns: x => new { x.protocol_id, x.protocol_version },
                        principalTable: "protocol",
                        principalColumns: new[] { "id", "version" });
                });

            // Stores one required json results document per row, along with the iteration number
            // and operation name. operation_id and screen_id are both nullable. The table must
            // come after operation and screen, which it references. Nothing makes (screen_id,
            // operation_id, iteration) unique, so repeated iterations produce extra rows.
            migrationBuilder.CreateTable(
                name: "iteration_data",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "uuid_generate_v4()"),
                    operation_id = table.Column<int>(type: "integer", nullable: true),
                    iteration = table.Column<int>(type: "integer", nullable: false),
                    operation_name = table.Column<string>(type: "varchar", nullable: false),
                    results = table.Column<string>(type: "json", nullable: false),
                    screen_id = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    // Rows are keyed by a generated uuid, not by the screen or operation they
                    // belong to.
                    table.PrimaryKey("PK_iteration_data", x => x.id);
                    // No action on delete: an operation that still has iteration data cannot be
                    // deleted, and this also blocks any cascade coming from a parent operation.
                    table.ForeignKey(
                        name: "FK_iteration_data_operation_operation_id",
                        column: x => x.operation_id,
                        principalTable: "operation",
                        principalColumn: "id");
                    // No action on delete: a screen with iteration data cannot be deleted until
                    // those rows are removed or detached. This rule outweighs the well_measurement
                    // cascade.
                    table.ForeignKey(
                        name: "FK_iteration_data_screen_screen_id",
                        column: x => x.screen_id,
                        principalTable: "screen",
                        principalColumn: "id");
                });

            // disc is declared with OperationResultDiscDto as its CLR type, so Npgsql serializes
            // that object into a json column instead of taking a raw string, while result is a raw
            // json string. operation_id, iteration, the well coordinates wellX/wellY and timestamp
            // are required, and the scan coordinates are optional. Only screen_id has a foreign
            // key, so operation_id is not checked against operation.
            migrationBuilder.CreateTable(
                name: "well_measurement",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false, defaultValueSql: "nextval('well_measurement_id_seq')"),
                    disc = table.Column<OperationResultDiscDto>(type: "json", nullable: true),
                    iteration = table.Column<int>(type: "integer", nullable: false),
                    operation_id = table.Column<int>(type: "integer", nullable: false),
                    result = table.Column<string>(type: "json", nullable: false),
                    scanX = table.Column<int>(type: "integer", nullable: true),
                    scanY = table.Column<int>(type: "integer", nullable: true),
                    screen_id = table.Column<int>(type: "integer", nullable: false),
                    signal_ref = table.Column<int>(type: "integer", nullable: true),
                    timestamp = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    wellX = table.Column<int>(type: "integer", nullable: false),
                    wellY = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // The integer id comes from well_measurement_id_seq.
                    table.PrimaryKey("PK_well_measurement", x => x.id);
                    // Cascade: deleting screen 7 removes all of its well measurements in the same
                    // statement. The delete still fails if iteration_data rows reference screen 7,
                    // and operation_results rows for screen 7 are left untouched.
                    table.ForeignKey(
                        name: "FK_well_measurement_screen_screen_id",
                        column: x => x.screen_id,
                        principalTable: "screen",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL does not index foreign-key columns on its own. This index serves joins
            // from a protocol version to its exports and the check made when that protocol version
            // is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_auto_export_protocol_id_protocol_version",
                table: "auto_export",
                columns: new[] { "protocol_id", "protocol_version" });

            // Same purpose for calculations; the column order matches the foreign key, so lookups
            // by protocol_id alone can use it too.
            migrationBuilder.CreateIndex(
                name: "IX_calculation_protocol_id_protocol_version",
                table: "calculation",
                columns: new[] { "protocol_id", "protocol_version" });

            // Non-unique index, so many rows can share an iteration number. It helps filters on
            // iteration across screens and operations.
            migrationBuilder.CreateIndex(
                name: "IX_iteration_data_iteration",
                table: "iteration_data",
                column: "iteration");

            // Serves the check that runs when an operation is deleted, including operations
            // reached through the parent cascade.
            migrationBuilder.CreateIndex(
                name: "IX_iteration_data_operation_id",
                table: "iteration_data",
                column: "operation_id");

            // Serves lookups of a screen's iteration data and the no-action check when a screen is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_iteration_data_screen_id",
                table: "iteration_data",
                column: "screen_id");

            // Lets the self-referencing cascade find the children of a deleted operation without
            // scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_operation_parent_id",
                table: "operation",
                column: "parent_id");

            // Serves loading a protocol version's operations and the check when that version is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_operation_protocol_id_protocol_version",
                table: "operation",
                columns: new[] { "protocol_id", "protocol_version" });

            // Serves the check when a plate type is deleted and lookups of the maps that use it.
            migrationBuilder.CreateIndex(
                name: "IX_plate_map_plate_type_id",
                table: "plate_map",
                column: "plate_type_id");

            // Indexes the nullable deleted_at column; rows with deleted_at NULL are indexed too,
            // so both deleted and live rows can be found through it.
            migrationBuilder.CreateIndex(
                name: "IX_protocol_deletedAt",
                table: "protocol",
                column: "deleted_at");

            // Plain boolean index; it does not limit how many versions of one id may be current.
            migrationBuilder.CreateIndex(
                name: "IX_protocol_is_current",
                table: "protocol",
                column: "is_current");

            // Non-unique, so different protocols, or versions of one protocol, may share a name.
            migrationBuilder.CreateIndex(
                name: "IX_protocol_name",
                table: "protocol",
                column: "name");

            // Serves the check when a plate type is deleted and lookups of the protocols that use
            // it.
            migrationBuilder.CreateIndex(
                name: "IX_protocol_plate_type",
                table: "protocol",
                column: "plate_type");

            // Serves loading a plate map's sample groups and the no-action check when a plate map
            // is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_sample_group_plate_map_id",
                table: "sample_group",
                column: "plate_map_id");

            // Serves the check when a user row is deleted and lookups of the screens a user
            // created.
            migrationBuilder.CreateIndex(
                name: "IX_screen_created_by",
                table: "screen",
                column: "created_by");

            // Non-unique, so several screens can carry the same name.
            migrationBuilder.CreateIndex(
                name: "IX_screen_name",
                table: "screen",
                column: "name");

            // Serves loading a protocol version's screens and the check when that version is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_screen_protocol_id_protocol_version",
                table: "screen",
                columns: new[] { "protocol_id", "protocol_version" });

            // Lets the cascade from screen find its well measurements quickly. Without it, each
            // screen delete would scan every well_measurement row.
            migrationBuilder.CreateIndex(
                name: "IX_well_measurement_screen_id",
                table: "well_measurement",
                column: "screen_id");
        }
    }
}
