using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.SeedingData;
using BRITELIX.Entities.SeedingData.FactoryPresetProtocol;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace BRITELIX.Entities.Tests;

/// <summary>Builds the DbContext as AddDatabaseDependencies (010) does, with the EF enum mappings, and migrates a fresh database once.</summary>
public sealed class MigratedDatabase : IDisposable
{
    private const string ConnectionString = "Host=localhost;Port=5432;Database=britelix_test_entities;Username=postgres;Password=postgres";

    public ServiceProvider Services { get; }

    public MigratedDatabase()
    {
        var dataSourceBuilder = new NpgsqlDataSourceBuilder(ConnectionString);
        dataSourceBuilder.EnableUnmappedTypes();
        dataSourceBuilder.EnableDynamicJson();
        var dataSource = dataSourceBuilder.Build();

        Services = new ServiceCollection()
            .AddDbContext<ProtocolDBContext>(options => options.UseNpgsql(dataSource, o => o.MapProtocolEnums()))
            .BuildServiceProvider();

        using (var scope = Services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<ProtocolDBContext>().Database.EnsureDeleted();
        }

        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["MigrateDatabase"] = "true" }).Build();
        Services.MigrateDatabase(configuration);
    }

    public ProtocolDBContext NewContext() => Services.CreateScope().ServiceProvider.GetRequiredService<ProtocolDBContext>();

    public void Dispose() => Services.Dispose();
}

public class DatabaseTests(MigratedDatabase database) : IClassFixture<MigratedDatabase>
{
    private static Task<List<ProtocolCountRow>> ProtocolCount(ProtocolDBContext context, Guid[] plateTypes) =>
        context.Database.SqlQuery<ProtocolCountRow>($"SELECT * FROM fetch_protocol_count({plateTypes})").ToListAsync();

    [Fact]
    public async Task Migrations_build_every_table_of_the_model_on_a_fresh_database()
    {
        using var context = database.NewContext();

        var modelTables = context.Model.GetEntityTypes().Select(e => e.GetTableName()).OfType<string>().Distinct().Order().ToList();
        var dbTables = await context.Database
            .SqlQuery<string>($"SELECT table_name AS \"Value\" FROM information_schema.tables WHERE table_schema = 'public'")
            .ToListAsync();

        Assert.Equal(16, modelTables.Count);
        Assert.All(modelTables, table => Assert.Contains(table, dbTables));
        Assert.Empty(await context.Database.GetPendingMigrationsAsync());
        Assert.Equal(context.Database.GetMigrations(), await context.Database.GetAppliedMigrationsAsync());
        Assert.False(context.Database.HasPendingModelChanges());

        var unknown = Guid.NewGuid();
        var row = Assert.Single(await ProtocolCount(context, [unknown]));
        Assert.Equal((unknown, 0), (row.Guid, row.ProtocolCount));
    }

    [Fact]
    public async Task Catalogue_seeds_and_the_factory_preset_protocol_are_stored_and_counted_per_plate_type()
    {
        using (var context = database.NewContext())
        {
            context.mirror.AddRange(MirrorsSeedData.Seeds());
            context.optical_filter.AddRange(OpticalFilterSeedData.Seeds());
            context.plate_type.AddRange(PlateTypesSeedData.Seeds());
            Assert.True(await context.SaveChangesAsync() > 0);
        }

        var seed = await FactoryPresetProtocolsSeedData.LoadFromFolderAsync(
            Path.Combine(AppContext.BaseDirectory, "FactoryPreset", "Protocols"));
        SeedPlateType seedPlateType = Assert.Single(seed.plate_type);
        PlateType plateType = seedPlateType.ToEntity();
        plateType.Guid = Guid.NewGuid();

        // SeedingRepository stores the plate type under a DB id and points the protocol data at it
        seed.SetIds(key: seedPlateType.id, value: plateType.Guid.ToString());
        SeedProtocol seedProtocol = Assert.Single(seed.GetAllSeedProtocols());
        Assert.Equal(plateType.Guid.ToString(), seedProtocol.plate_type);
        Assert.Same(seedPlateType, seedProtocol.PlateType);
        Assert.Equal(plateType.Guid.ToString(), seedProtocol.PlateMap.plate_type_id);
        Assert.Single(seedProtocol.PlateMap.DefinedSampleGroups!);
        Assert.Equal(2, seedProtocol.Operations.Count);
        Assert.Single(seedProtocol.AutoExports);

        using (var context = database.NewContext())
        {
            context.plate_type.Add(plateType);
            Protocol protocol = seedProtocol.ToEntity();
            context.plate_map.Add(protocol.PlateMap!);
            context.protocol.Add(protocol);
            await context.SaveChangesAsync();
        }

        using (var context = database.NewContext())
        {
            Protocol stored = await context.protocol
                .Include(p => p.PlateType)
                .Include(p => p.ProtocolsPlateMaps).ThenInclude(pm => pm.PlateMap).ThenInclude(pm => pm.DefinedSampleGroups)
                .Include(p => p.Operations).Include(p => p.Calculations).Include(p => p.AutoExports)
                .SingleAsync(p => p.Name == seedProtocol.name && p.IsCurrent);
            stored.PlateMap = stored.ProtocolsPlateMaps!.First().PlateMap;

            // a second seeding finds the stored protocol unchanged and adds no new version
            Assert.True(ProtocolComparisons.CompareProtocolEntityWithSeedData(stored, seedProtocol, true));
            var row = Assert.Single(await ProtocolCount(context, [plateType.Guid]));
            Assert.Equal(1, row.ProtocolCount);
        }
    }
}
