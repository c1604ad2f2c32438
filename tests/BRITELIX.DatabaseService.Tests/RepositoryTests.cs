using System.Security.Claims;
using System.Text.Json;
using BRITELIX.API.ApplicationBuilder;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.AuthInfoService;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Interfaces;
using BRITELIX.Utilities.WebSocketClient;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BRITELIX.DatabaseService.Tests;

/// <summary>Registers the DbContext and the repositories through AddDatabaseDependencies, as the API does, on a freshly migrated database.</summary>
public sealed class MigratedDatabase : IDisposable
{
    private const string ConnectionString = "Host=localhost;Port=5432;Database=britelix_test_ds;Username=postgres;Password=postgres";

    public ServiceProvider Services { get; }

    public MigratedDatabase()
    {
        var services = new ServiceCollection();
        services.AddDatabaseDependencies(ConnectionString, WebApplication.CreateBuilder().Environment);
        // registered by AddBusinessDependencies (003) in the API
        services.AddHttpContextAccessor().AddScoped<IUserResolverService, UserResolverService>().AddSingleton<SharedConnectionState>();
        Services = services.BuildServiceProvider();

        using (var scope = Services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<ProtocolDBContext>().Database.EnsureDeleted();
        }
        Services.MigrateDatabase(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["MigrateDatabase"] = "true" }).Build());
    }

    public T Get<T>() where T : notnull => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    public void Dispose() => Services.Dispose();
}

public class RepositoryTests(MigratedDatabase db) : IClassFixture<MigratedDatabase>
{
    private static Protocol NewProtocol(string name, string description, Guid? plateType = null, int plateFormat = 96,
        bool isCurrent = true, DateTime? deletedAt = null, Guid? id = null, params (string Name, OperationType Type)[] operations) => new()
    {
        Id = id ?? Guid.NewGuid(),
        Version = Guid.NewGuid(),
        Name = name,
        Description = description,
        PlateTypeId = plateType,
        PlateFormat = plateFormat,
        IsCurrent = isCurrent,
        DeletedAt = deletedAt,
        LastModifiedAt = new DateTime(2020, 1, 1),
        Operations = operations.Select((o, i) => new Operation { Name = o.Name, Type = o.Type, Ordinal = i }).ToList(),
    };

    private async Task<T> Store<T>(T entity) where T : class
    {
        var context = db.Get<ProtocolDBContext>();
        context.Add(entity);
        await context.SaveChangesAsync();
        return entity;
    }

    private static FetchListQuery Query(string sort, int page, int perPage, params (string Key, Op Op, string Value)[] filters) => new()
    {
        Sort = sort,
        Page = page,
        PerPage = perPage,
        Filter = filters.ToDictionary(f => f.Key, f => new Dictionary<Op, string> { [f.Op] = f.Value }),
    };

    [Fact]
    public async Task Protocol_list_filters_with_each_operator_sorts_and_pages_current_protocols_only()
    {
        var tag = Guid.NewGuid().ToString("N");
        await Store(NewProtocol("Alpha", tag, plateFormat: 384, operations: ("Read", OperationType.ABS_MONO)));
        await Store(NewProtocol("Beta", tag, operations: ("Read", OperationType.ALPHA)));
        await Store(NewProtocol("Gamma", tag, operations: ("Read", OperationType.ALPHA)));
        await Store(NewProtocol("Delta", tag, isCurrent: false));
        await Store(NewProtocol("Epsilon", tag, deletedAt: DateTime.UtcNow));
        var repository = db.Get<IProtocolRepository>();

        async Task<List<string>> Names(FetchListQuery query) =>
            (await repository.GetAllProtocols(query, default)).Value.resources.Select(p => p.Name).ToList();

        var firstPage = (await repository.GetAllProtocols(Query("-name", 0, 2, ("description", Op.Contains, tag)), default)).Value;
        Assert.Equal(["Gamma", "Beta"], firstPage.resources.Select(p => p.Name));
        Assert.Equal(3, firstPage.metaData.totalCount);
        Assert.Equal(["Alpha"], await Names(Query("-name", 1, 2, ("description", Op.Contains, tag))));
        Assert.Equal(["Alpha", "Beta", "Gamma"], await Names(Query("name", 0, 10, ("description", Op.Eq, tag))));

        Assert.Equal(["Beta"], await Names(Query("name", 0, 10, ("description", Op.Eq, tag), ("name", Op.StartsWith, "be"))));
        Assert.Equal(["Gamma"], await Names(Query("name", 0, 10, ("description", Op.Eq, tag), ("name", Op.EndsWith, "MMA"))));
        Assert.Equal(["Alpha", "Gamma"], await Names(Query("name", 0, 10, ("description", Op.Eq, tag), ("name", Op.Neq, "Beta"))));
        Assert.Equal(["Alpha"], await Names(Query("name", 0, 10, ("description", Op.Eq, tag), ("plateFormat", Op.Gt, "96"))));
        Assert.Equal(["Beta", "Gamma"], await Names(Query("name", 0, 10, ("description", Op.Eq, tag), ("plateFormat", Op.Lt, "384"))));
        Assert.Equal(["Alpha"], await Names(Query("name", 0, 10, ("description", Op.Eq, tag), ("plateFormat", Op.Gte, "384"))));
        Assert.Equal(["Beta", "Gamma"], await Names(Query("name", 0, 10, ("description", Op.Eq, tag), ("plateFormat", Op.Lte, "96"))));
        // measurementSequence matches protocols that have any operation of that type (the PG enum is compared in SQL)
        Assert.Equal(["Alpha"], await Names(Query("name", 0, 10, ("description", Op.Eq, tag), ("measurementSequence", Op.Eq, "abs_mono"))));
    }

    [Fact]
    public async Task Screen_list_filters_by_protocol_and_operation_name_and_sorts_on_start_time()
    {
        var tag = Guid.NewGuid().ToString("N");
        var alpha = await Store(NewProtocol($"Alpha {tag}", tag, operations: ("Read A", OperationType.ABS_MONO)));
        var beta = await Store(NewProtocol($"Beta {tag}", tag, operations: ("Read B", OperationType.ABS_MONO)));
        Screen NewScreen(Protocol p, int day, string comments) => new()
        {
            Name = "run", Comments = comments, StartTimes = [], ScreenState = ScreenState.FINISHED,
            StartedAt = new DateTime(2025, 1, day), ProtocolId = p.Id, ProtocolVersion = p.Version,
        };
        var early = await Store(NewScreen(alpha, 1, "day"));
        var late = await Store(NewScreen(alpha, 2, "night"));
        var other = await Store(NewScreen(beta, 3, "night"));
        var repository = db.Get<IScreenRepository>();

        async Task<List<int>> Ids(FetchListQuery query) =>
            (await repository.FetchScreenList(query, default)).Value.resources.Select(s => s.Id).ToList();

        Assert.Equal([late.Id, early.Id], await Ids(Query("-startedAt", 0, 10, ("protocolName", Op.Contains, tag), ("operationName", Op.Eq, "Read A"))));
        Assert.Equal([early.Id, late.Id, other.Id], await Ids(Query("startedAt", 0, 10, ("protocolName", Op.EndsWith, tag))));
        Assert.Equal([late.Id, other.Id], await Ids(Query("startedAt", 0, 10, ("protocolName", Op.Contains, tag), ("comments", Op.Eq, "night"))));
    }

    [Fact]
    public async Task Ordinals_move_only_the_named_operation_or_calculation_and_marking_stamps_only_the_chosen_version()
    {
        var id = Guid.NewGuid();
        var old = await Store(NewProtocol("Ordinals", "old", isCurrent: false, id: id));
        var protocol = NewProtocol("Ordinals", "current", id: id, operations: [("A", OperationType.ABS_MONO), ("B", OperationType.ABS_MONO), ("C", OperationType.ABS_MONO)]);
        protocol.Calculations = new[] { 0, 1 }.Select(i => new Calculation { DisplayName = $"X{i}", Parameters = "", Attributes = new { }, Ordinal = i }).ToList();
        await Store(protocol);
        var repository = db.Get<IProtocolRepository>();

        // the ids arrive as JSON values in the ordinals request body (OrdinalElementUpdateDto.ElementId is object)
        Assert.True((await repository.UpdateSequenceOrdinals<Operation>(JsonSerializer.SerializeToElement(protocol.Operations![2].Id), 0, default)).Value);
        Assert.True((await repository.UpdateSequenceOrdinals<Operation>(JsonSerializer.SerializeToElement(protocol.Operations[0].Id), 2, default)).Value);
        Assert.True((await repository.UpdateSequenceOrdinals<Calculation>(JsonSerializer.SerializeToElement(protocol.Calculations[1].Id), 0, default)).Value);
        Assert.False((await repository.UpdateSequenceOrdinals<Calculation>(JsonSerializer.SerializeToElement(Guid.NewGuid()), 1, default)).Value);

        var context = db.Get<ProtocolDBContext>();
        Assert.Equal(["C", "B", "A"], context.operation.Where(o => o.ProtocolId == id).OrderBy(o => o.Ordinal).Select(o => o.Name));
        Assert.Equal([0, 0], context.calculation.Where(c => c.ProtocolId == id).OrderBy(c => c.DisplayName).Select(c => c.Ordinal));

        Assert.True((await repository.MarkProtocolAsModified(id)).Value);
        var stamps = context.protocol.Where(p => p.Id == id).ToDictionary(p => p.Version, p => p.LastModifiedAt);
        Assert.True(stamps[protocol.Version] > DateTime.UtcNow.AddMinutes(-5));
        Assert.Equal(new DateTime(2020, 1, 1), stamps[old.Version]);
        Assert.True((await repository.MarkProtocolAsModified(id, old.Version, false)).Value);
        Assert.True(context.protocol.AsNoTracking().Single(p => p.Version == old.Version).LastModifiedAt > DateTime.UtcNow.AddMinutes(-5));
        Assert.False((await repository.MarkProtocolAsModified(Guid.NewGuid())).Value);
    }

    [Fact]
    public async Task Protocol_count_per_plate_type_counts_current_undeleted_protocols_once()
    {
        var plateTypes = await Task.WhenAll(new[] { "A", "B", "C" }.Select(n => Store(new PlateType { Guid = Guid.NewGuid(), Name = n, WellsX = 12, WellsY = 8 })));
        var (a, b, c) = (plateTypes[0].Guid, plateTypes[1].Guid, plateTypes[2].Guid);
        var id = Guid.NewGuid();
        await Store(NewProtocol("P1", "", plateType: a, id: id));
        await Store(NewProtocol("P1", "", plateType: a, id: id, isCurrent: false));
        await Store(NewProtocol("P2", "", plateType: a));
        await Store(NewProtocol("P3", "", plateType: b, deletedAt: DateTime.UtcNow));

        var rows = (await db.Get<IPlateTypeRepository>().FetchProtocolCount([a, b, c], default)).Value;

        Assert.Equal(new Dictionary<Guid, int> { [a] = 2, [b] = 0, [c] = 0 }, rows.ToDictionary(r => (Guid)r[0], r => (int)r[1]));
    }

    [Fact]
    public async Task Screen_sync_to_a_new_protocol_version_moves_kept_results_and_drops_the_others_and_marking_names_the_user()
    {
        var id = Guid.NewGuid();
        var v1 = await Store(NewProtocol("Sync", "", id: id, isCurrent: false, operations: [("Keep", OperationType.ABS_MONO), ("Drop", OperationType.ABS_MONO)]));
        var v2 = await Store(NewProtocol("Sync", "", id: id, operations: ("Keep", OperationType.ABS_MONO)));
        var screen = await Store(new Screen { Name = "run", Comments = "", StartTimes = [], ScreenState = ScreenState.FINISHED, ProtocolId = id, ProtocolVersion = v1.Version });
        var context = db.Get<ProtocolDBContext>();
        foreach (var op in v1.Operations!)
        {
            context.well_measurement.Add(new WellMeasurement { ScreenId = screen.Id, OperationId = op.Id, Result = "{}" });
            context.operation_results.Add(new OperationResults { ScreenId = screen.Id, OperationName = op.Name, Measurements = new() });
        }
        await context.SaveChangesAsync();

        var accessor = db.Services.GetRequiredService<IHttpContextAccessor>();
        accessor.HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("sub", "user-1"), new Claim("name", "Ann")], "test")) };
        try
        {
            var repository = db.Get<IScreenRepository>();
            var keep = v1.Operations![0].Id;
            Assert.True((await repository.SyncScreenWithNewProtocolVersion(screen.Id, v2.Version, new() { [keep] = v2.Operations![0].Id }, default)).Value);
            Assert.True((await repository.MarkScreenAsModified(screen.Id, default)).Value);
        }
        finally
        {
            accessor.HttpContext = null;
        }

        context = db.Get<ProtocolDBContext>();
        var stored = context.screen.Single(s => s.Id == screen.Id);
        Assert.Equal((v2.Version, true, "user-1"), (stored.ProtocolVersion, stored.IsModified, stored.ModifiedBy));
        Assert.Equal([v2.Operations![0].Id], context.well_measurement.Where(w => w.ScreenId == screen.Id).Select(w => w.OperationId));
        Assert.Equal(["Keep"], context.operation_results.Where(r => r.ScreenId == screen.Id).Select(r => r.OperationName));
    }
}
