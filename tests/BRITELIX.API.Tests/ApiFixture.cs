using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;

namespace BRITELIX.API.Tests;

/// <summary>
/// Npgsql reads this switch once, at its first use; ProtocolDBContext sets it, but the tests use Npgsql before (to drop their databases)
/// </summary>
internal static class NpgsqlTimestamps
{
    [ModuleInitializer]
    internal static void UseLegacyTimestamps() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
}

[CollectionDefinition(Name)]
public sealed class ApiCollection : ICollectionFixture<ApiFixture>
{
    public const string Name = "api";
}

/// <summary>
/// The API as Program.cs starts it, on the database britelix_test_api made anew (migrated at start), without tokens
/// (Auth:Required=false), with a small fake of the identity provider's /language. Shared by all API tests: use [Collection(ApiCollection.Name)].
/// </summary>
public sealed class ApiFixture : WebApplicationFactory<Program>
{
    public const string Database = "britelix_test_api";
    public const string ConnectionString = $"Host=localhost;Port=5432;Database={Database};Username=postgres;Password=postgres";

    private readonly WebApplication _identityProvider;

    /// <summary>
    /// The language the fake identity provider holds; null makes its /language fail
    /// </summary>
    public string? Language { get; set; } = "en";
    public HttpClient Client { get; }

    public ApiFixture()
    {
        using (var connection = new NpgsqlConnection("Host=localhost;Port=5432;Username=postgres;Password=postgres;Database=postgres"))
        {
            connection.Open();
            new NpgsqlCommand($"DROP DATABASE IF EXISTS {Database} WITH (FORCE)", connection).ExecuteNonQuery();
        }

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _identityProvider = builder.Build();
        _identityProvider.MapGet("/language", () => Language is null ? Results.StatusCode(503) : Results.Json(Language));
        _identityProvider.MapPost("/language", (string lang) => Language = lang);
        _identityProvider.StartAsync().GetAwaiter().GetResult();

        Client = CreateClient();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", ConnectionString);
        builder.UseSetting("MigrateDatabase", "true");
        builder.UseSetting("EnableSeeding", "true");
        builder.UseSetting("DefaultLanguage", "en");
        builder.UseSetting("Auth:Required", "false");
        builder.UseSetting("Auth:IdentityProviderUrl", _identityProvider.Urls.First() + "/auth");
    }

    public async Task<JsonNode> Json(HttpResponseMessage response)
    {
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }

    public async Task<JsonNode> Get(string url) => await Json(await Client.GetAsync(url));
    public async Task<JsonNode> Post(string url, object body) => await Json(await Client.PostAsJsonAsync(url, body));
    public async Task<JsonNode> Patch(string url, object body) => await Json(await Client.PatchAsJsonAsync(url, body));

    public static string Unique(string name) => $"{name} {Guid.NewGuid().ToString()[..8]}";

    /// <summary>
    /// A 96-well plate type (PlateTypeDto)
    /// </summary>
    public static JsonObject PlateType(string name) => new()
    {
        ["name"] = name, ["isProtrusionVisible"] = false, ["plateColor"] = "white", ["bottomTransparency"] = "opaque",
        ["wellShapeTop"] = "round", ["wellShapeBottom"] = "f_bottom", ["wellsX"] = 12, ["wellsY"] = 8, ["wellSpacing"] = 9,
        ["wellVolume"] = 340, ["wellDepth"] = 10.9, ["wellDiameterTop"] = 6.96, ["wellDiameterBottom"] = 6.4, ["height"] = 14.4,
        ["flangeHeight"] = 2.5, ["cornerWell1X"] = 14.38, ["cornerWell1Y"] = 11.24, ["cornerWell2X"] = 113.38, ["cornerWell2Y"] = 11.24,
        ["cornerWell3X"] = 14.38, ["cornerWell3Y"] = 74.24, ["cornerWell4X"] = 113.38, ["cornerWell4Y"] = 74.24,
    };

    /// <summary>
    /// A protocol (ProtocolDto) on a new plate type, with a plate map of one blank well
    /// </summary>
    public static JsonObject Protocol(string name, string plateTypeId) => new()
    {
        ["name"] = name, ["description"] = "test", ["plateFormat"] = 96, ["plateType"] = new JsonObject { ["guid"] = plateTypeId },
        ["plateMap"] = PlateMap("plate map", plateTypeId, "blank"),
    };

    public static JsonObject PlateMap(string name, string plateTypeId, params string[] sampleTypes) => new()
    {
        ["name"] = name, ["plateType"] = new JsonObject { ["guid"] = plateTypeId }, ["targetFormat"] = new JsonObject { ["row"] = 8, ["column"] = 12 },
        ["definedSampleGroups"] = new JsonArray(sampleTypes.Select(t => (JsonNode)SampleGroup(t)).ToArray()),
        ["map"] = new JsonArray(sampleTypes.Select((t, i) => (JsonNode)new JsonObject { ["key"] = $"A{i + 1}", ["value"] = SampleGroup(t) }).ToArray()),
    };

    private static JsonObject SampleGroup(string type) => new() { ["type"] = type, ["label"] = type, ["prefix"] = type[..1].ToUpper(), ["color"] = "#9e9e9e", ["isPredefined"] = true };

    public async Task<JsonNode> CreateProtocol(string name)
    {
        var plateType = await Post("web/plate-types/", PlateType(Unique("Plate")));
        return await Post("web/protocols/", Protocol(name, plateType["guid"]!.ToString()));
    }

    public override async ValueTask DisposeAsync()
    {
        await _identityProvider.DisposeAsync();
        await base.DisposeAsync();
    }
}
