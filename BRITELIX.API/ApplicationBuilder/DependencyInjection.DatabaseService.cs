/*
 * Builds one Npgsql data source with the C#-to-PostgreSQL enum mappings and JSON support, then
 * registers a pooled ProtocolDBContext over it along with the scoped repositories, a memory cache
 * and a shared string set. AddDatabaseDependencies calls AddDependencies itself, which also
 * registers DbContext as ProtocolDBContext so code asking for the base DbContext type gets that
 * context class.
 */
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.DatabaseService.Repository;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.EnumTypes;
using Microsoft.AspNetCore.Hosting;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Npgsql;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;

namespace BRITELIX.API.ApplicationBuilder;

public static partial class DependencyInjection
{
    /// <summary>
    /// Adds the necessary services to the application to connect to the database
    /// </summary>
    public static IServiceCollection AddDatabaseDependencies(this IServiceCollection services, string dbConnectionString, IWebHostEnvironment env)
    {
        // The builder collects type mappings that take effect when Build is called, so every
        // MapEnum call has to come before the Build call below.
        var dataSourceBuilder = new NpgsqlDataSourceBuilder(dbConnectionString);

        // Each MapEnum pairs a C# enum with a named PostgreSQL enum type so Npgsql can read and
        // write those columns, and the string must match the type name in the database exactly.
        dataSourceBuilder.MapEnum<PlateColor>("plate_type_plate_color_enum");
        dataSourceBuilder.MapEnum<PlateBottomTransparency>("plate_type_bottom_transparency_enum");
        dataSourceBuilder.MapEnum<OpticsOrigin>("optical_filter_origin_enum");
        dataSourceBuilder.MapEnum<ExportType>("auto_export_type_enum");
        dataSourceBuilder.MapEnum<FileParameters>("auto_export_filename_parameters_enum");
        dataSourceBuilder.MapEnum<ExportLayoutType>("auto_export_layout_type_enum");
        dataSourceBuilder.MapEnum<ExportFormat>("auto_export_format_enum");
        dataSourceBuilder.MapEnum<Delimiter>("auto_export_delimiter_enum");
        dataSourceBuilder.MapEnum<SampleType>("sample_group_type_enum");
        dataSourceBuilder.MapEnum<CalculationType>("calculation_type_enum");
        dataSourceBuilder.MapEnum<OperationType>("operation_type_enum");
        dataSourceBuilder.MapEnum<ScreenState>("screen_screen_state_enum");

        // With no name given, Npgsql derives the PostgreSQL type name from the C# type name using
        // its default name translator.
        dataSourceBuilder.MapEnum<PolarizationType>();
        dataSourceBuilder.MapEnum<OpticsOrigin>();

        dataSourceBuilder.MapEnum<WellShapeTop>("plate_type_well_shape_top_enum");
        dataSourceBuilder.MapEnum<WellShapeBottom>("plate_type_well_shape_bottom_enum");
        dataSourceBuilder.MapEnum<FillDirection>("sample_group_fill_direction_enum");
        dataSourceBuilder.MapEnum<ConcentrationUnit>("sample_group_concentration_units_enum");
        dataSourceBuilder.MapEnum<OpticalFilterSupportedMeasurements>("optical_filter_supported_measurements_enum");
        dataSourceBuilder.MapEnum<MirrorUseWith>("mirror_use_with_enum");
        // EnableUnmappedTypes turns on support for types that have no explicit mapping here.
        // EnableDynamicJson lets arbitrary C# types be serialized to json and jsonb columns with
        // System.Text.Json.
        dataSourceBuilder.EnableUnmappedTypes();
        dataSourceBuilder.EnableDynamicJson();

        // The data source is built once and captured by the options lambda, so all pooled contexts
        // share it and its connection pool.
        var dataSource = dataSourceBuilder.Build();

        // Contexts are reused from a pool that keeps at most 1024 instances, and sensitive
        // parameter values are logged only when the host environment is Development.
        services.AddDbContextPool<ProtocolDBContext>((options) =>
        {
            options.UseNpgsql(dataSource, o => o.MapProtocolEnums())
                .EnableSensitiveDataLogging(env.IsDevelopment())
                .ConfigureWarnings(warnings =>
                {
                    // This stops EF Core from logging its warning that sensitive data logging is
                    // on, so Development runs do not report it each time.
                    warnings.Ignore(Microsoft.EntityFrameworkCore.Diagnostics.CoreEventId.SensitiveDataLoggingEnabledWarning);
                });
        }, 1024);
        services.AddDependencies();
        services.AddMemoryCache();
        // This is registered as a singleton, so everything that resolves HashSet<string> gets the
        // same set for the lifetime of the application.
        services.AddSingleton<HashSet<string>>();


        return services;
    }

    /// <summary>
    /// This method injects dependencies into the application.
    /// </summary>
    public static IServiceCollection AddDependencies(this IServiceCollection services)
    {
        // Each request scope gets its own repository instances, and those resolved in one scope
        // share the same ProtocolDBContext.
        services.AddScoped<IProtocolRepository, ProtocolRepository>()
                .AddScoped<IOperationRepository, OperationRepository>()
                .AddScoped<IPlateTypeRepository, PlateTypeRepository>()
                .AddScoped<IPlateMapRepository, PlateMapRepository>()
                .AddScoped<ICalculationRepository, CalculationRepository>()
                .AddScoped<IMirrorRepository, MirrorRepository>()
                .AddScoped<IOpticalFilterRepository, OpticalFilterRepository>()
                .AddScoped<IScreenRepository, ScreenRepository>()
                .AddScoped<IOperationResultRepository, OperationResultRepository>()
                .AddScoped<ISeedingRepository, SeedingRepository>()
                .AddScoped<IExportRepository, ExportRepository>()
                .AddScoped<IUserRepository, UserRepository>()
                .AddDbContext<DbContext, ProtocolDBContext>();

        return services;
    }

}
