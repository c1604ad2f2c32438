using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using BRITELIX.Entities.Dtos.Resources;
using Microsoft.AspNetCore.Hosting;

namespace BRITELIX.API.Tests;

/// <summary>
/// One test per job of the API, each through HTTP as a user of the web front end sends it
/// </summary>
[Collection(ApiCollection.Name)]
public class ApiTests(ApiFixture api)
{
    private readonly HttpClient _client = api.Client;

    private static string[] Names(JsonNode list, string key = "name") => list.AsArray().Select(i => i![key]!.ToString()).ToArray();
    private static string[] Strings(JsonNode list) => list.AsArray().Select(i => i!.ToString()).ToArray();

    [Fact]
    public async Task Plate_types_are_created_listed_updated_counted_and_deleted()
    {
        var name = ApiFixture.Unique("Plate");
        var id = (await api.Post("web/plate-types/", ApiFixture.PlateType(name)))["guid"]!.ToString();
        var service = ApiFixture.PlateType(ApiFixture.Unique("Service"));
        service["isServiceType"] = true;
        await api.Post("web/plate-types/", service);

        Assert.Equal(96, (int)(await api.Get($"web/plate-types/{id}"))["format"]!);
        Assert.Equal(id, (await api.Get($"web/plate-types/?name={name}&wellsX=12&wellsY=8"))["guid"]!.ToString());
        Assert.Contains(service["name"]!.ToString(), Names(await api.Get("web/plate-types/")));
        Assert.DoesNotContain(service["name"]!.ToString(), Names(await api.Get("web/plate-types/?omitServiceTypes=true")));

        // the front end sends back what it got, "format" included
        Assert.True((bool)(await api.Patch($"web/plate-types/{id}", new { name = name + "b", wellVolume = 300, format = 96 })));
        var updated = await api.Get($"web/plate-types/{id}");
        Assert.Equal((name + "b", 300), (updated["name"]!.ToString(), (int)updated["wellVolume"]!));

        await api.Post("web/protocols/", ApiFixture.Protocol(ApiFixture.Unique("Counted"), id));
        Assert.Equal(1, (int)(await api.Get($"web/plate-types/protocol-count?list={id}"))[0]![1]!);

        var other = (await api.Post("web/plate-types/", ApiFixture.PlateType(ApiFixture.Unique("Plate"))))["guid"]!.ToString();
        Assert.True((bool)(await api.Json(await _client.SendAsync(new(HttpMethod.Delete, "web/plate-types/") { Content = JsonContent.Create(new[] { other }) }))));
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"web/plate-types/{other}")).StatusCode);
    }

    [Fact]
    public async Task Protocols_are_created_found_listed_edited_step_by_step_duplicated_and_deleted()
    {
        var name = ApiFixture.Unique("Protocol");
        var protocol = await api.CreateProtocol(name);
        var id = protocol["id"]!.ToString();
        var plateType = protocol["plateType"]!["guid"]!.ToString();

        Assert.Equal(name, (await api.Get($"web/protocols/{id}"))["name"]!.ToString());
        Assert.True((bool)(await api.Get($"web/protocols/validate?name={name}")));
        Assert.False((bool)(await api.Get($"web/protocols/validate?name={name}x")));
        Assert.Equal([name], Strings(await api.Get($"web/protocols/matching-names/{name}")));
        var page = await api.Get($"web/protocols/?page=0&perPage=5&sort=-name&filter[name][contains]={name[^8..]}");
        Assert.Equal((1, name), ((int)page["metaData"]!["totalCount"]!, page["resources"]![0]!["name"]!.ToString()));

        // each wizard step saves its part
        Assert.True((bool)(await api.Patch($"web/protocols/{id}?configurationStep=general", new { name = name + "b", description = "changed" })));
        var plateMap = ApiFixture.PlateMap("plate map 2", plateType, "blank", "standard");
        plateMap["id"] = protocol["plateMap"]!["id"]!.ToString();
        Assert.True((bool)(await api.Patch($"web/protocols/{id}?configurationStep=plate_map", new { plateMap })));
        var autoExports = new[] { new { fileName = "export", filenameParameters = new[] { "protocol_name" }, type = "plate", layoutType = "standard", format = "csv", delimiter = "comma" } };
        Assert.True((bool)(await api.Patch($"web/protocols/{id}?configurationStep=auto_export", new { autoExports })));
        var saved = await api.Get($"web/protocols/{id}");
        Assert.Equal(name + "b", saved["name"]!.ToString());
        Assert.Equal(["blank", "standard"], Names(saved["plateMap"]!["definedSampleGroups"]!, "type").Order());
        Assert.Equal(["export"], Names(saved["autoExports"]!, "fileName"));

        Assert.NotEqual(saved["version"]!.ToString(), (await api.Get($"web/protocols/{id}/latest-version"))["version"]!.ToString());
        var copy = await api.Json(await _client.PostAsync($"web/protocols/{id}/duplicate/{name}c", null));
        Assert.Equal(["blank", "standard"], Names(copy["plateMap"]!["definedSampleGroups"]!, "type").Order());
        var copyId = copy["id"]!.ToString();

        // the protocol with a working version cannot be deleted, its copies can
        var otherCopyId = (await api.Json(await _client.PostAsync($"web/protocols/{id}/duplicate/{name}d", null)))["id"]!.ToString();
        Assert.Equal([id], Strings(await api.Post("web/protocols/filter-deletable", new[] { id, copyId })));
        Assert.False((bool)(await api.Post("web/protocols/delete-protocols", new[] { id })));
        Assert.True((bool)(await api.Post("web/protocols/delete-protocols", new[] { otherCopyId })));
        Assert.True((bool)(await api.Json(await _client.DeleteAsync($"web/protocols/{copyId}"))));
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"web/protocols/{copyId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"web/protocols/{otherCopyId}")).StatusCode);
    }

    [Fact]
    public async Task Operations_are_created_nested_reordered_edited_and_deleted()
    {
        var id = (await api.CreateProtocol(ApiFixture.Unique("Operations")))["id"]!.ToString();
        var shake = await api.Post($"web/Operations/?protocolId={id}", new { type = "shake", name = "shake", displayName = "Shake", ordinal = 1, duration = 5000, shakeMode = "orbital", speed = "600" });
        var kinetic = await api.Post($"web/Operations/?protocolId={id}", new { type = "plate_kinetic", name = "plate_kinetic", displayName = "Kinetic", ordinal = 2 });
        var delay = await api.Post($"web/Operations/?protocolId={id}", new { type = "delay", name = "delay", displayName = "Delay", ordinal = 3, duration = 2000 });

        Assert.True((bool)(await api.Patch($"web/Operations/{shake["id"]}/association?parentOperationId={kinetic["id"]}", new { })));
        Assert.True((bool)(await api.Patch($"web/protocols/{id}/ordinals", new { sequence = "measurementSequence", values = new[] { new { elementId = (int)delay["id"]!, value = 1 }, new { elementId = (int)kinetic["id"]!, value = 2 } } })));
        Assert.True((bool)(await api.Patch($"web/protocols/{id}?configurationStep=operations", new { measurementSequence = new[] { new { id = (int)delay["id"]!, type = "delay", name = "delay", displayName = "Delay 2", ordinal = 1, duration = 3000 } } })));

        var sequence = (await api.Get($"web/protocols/{id}"))["measurementSequence"]!;
        Assert.Equal(["Delay 2", "Kinetic"], Names(sequence, "displayName"));
        Assert.Equal(3000, (int)sequence[0]!["duration"]!);
        Assert.Equal(["Shake"], Names(sequence[1]!["children"]!, "displayName"));

        Assert.True((bool)(await api.Json(await _client.DeleteAsync($"web/Operations/{delay["id"]}?protocolId={id}"))));
        Assert.Equal(["Kinetic"], Names((await api.Get($"web/protocols/{id}"))["measurementSequence"]!, "displayName"));
    }

    [Fact]
    public async Task Optical_filters_and_mirrors_are_listed_once_seeded()
    {
        Assert.True((bool)(await api.Json(await _client.PostAsync("web/seed?seedPlateTypesData=false&seedProtocolData=false", null))));

        var filters = await api.Get("web/optical-filters");
        Assert.NotEmpty(filters.AsArray());
        Assert.All(filters.AsArray(), f => Assert.Equal("factory-preset", f!["opticsOrigin"]!.ToString()));
        Assert.Contains("DLP 500", Names(await api.Get("web/mirrors")));
    }

    [Fact]
    public async Task Seeding_adds_the_factory_presets_only_when_enabled()
    {
        using (var disabled = api.WithWebHostBuilder(b => b.UseSetting("EnableSeeding", "false")))
        {
            Assert.False((bool)(await api.Json(await disabled.CreateClient().PostAsync("web/seed", null))));
        }

        Assert.True((bool)(await api.Json(await _client.PostAsync("web/seed", null))));
        var presets = await api.Get("web/protocols/?page=0&perPage=5&filter[name][eq]=Shake and Wait");
        Assert.True((bool)presets["resources"]![0]!["isFactoryPreset"]!);
    }

    [Fact]
    public async Task Screens_are_created_listed_updated_aborted_and_deleted()
    {
        var protocol = await api.CreateProtocol(ApiFixture.Unique("Screens"));
        var screen = new { name = "Run", comments = "", screenState = "2", startedAt = "2026-01-01T10:00:00Z", startTimes = Array.Empty<string>(), protocol = new { id = protocol["id"], version = protocol["version"] } };
        var id = (int)(await api.Post("web/screens/", screen))["id"]!;
        var other = (int)(await api.Post("web/screens/", screen))["id"]!;

        var fetched = await api.Get($"web/screens/{id}");
        Assert.Equal(protocol["name"]!.ToString(), fetched["protocol"]!["name"]!.ToString());
        var list = await api.Get($"web/screens/?page=0&perPage=10&filter[protocolName][eq]={protocol["name"]}");
        Assert.Equal(2, (int)list["metaData"]!["totalCount"]!);

        // the front end sends back the screen it fetched, changed
        fetched["comments"] = "done";
        fetched["screenState"] = 1;
        Assert.True((bool)(await api.Patch("web/screens/", fetched)));
        Assert.Equal(("done", 1), ((await api.Get($"web/screens/{id}"))["comments"]!.ToString(), (int)(await api.Get($"web/screens/{id}"))["screenState"]!));
        Assert.True((bool)(await api.Patch($"web/screens/abort-screen/{id}", new { })));
        Assert.Equal(3, (int)(await api.Get($"web/screens/{id}"))["screenState"]!);

        Assert.True((bool)(await api.Post("web/screens/delete-screens", new { ids = new[] { id, other } })));
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"web/screens/{id}")).StatusCode);
    }

    [Fact]
    public async Task Migrations_of_the_code_are_all_applied()
    {
        var code = Strings(await api.Get("migration/code-migrations"));
        Assert.Contains("20240731191124_Migration1.0", code);
        Assert.Equal(code, Strings(await api.Get("migration/applied-migrations")));
        Assert.Empty((await api.Get("migration/pending-migrations")).AsArray());
    }

    [Fact]
    public async Task Language_is_read_and_set_through_the_identity_provider_with_the_default_as_fallback()
    {
        Assert.True((bool)(await api.Json(await _client.PostAsync("web/language?lang=DE", null))));
        Assert.Equal("de", api.Language);
        Assert.Equal("de", await _client.GetStringAsync("web/language"));

        api.Language = null;
        Assert.Equal("en", await _client.GetStringAsync("web/language"));
        api.Language = "en";
    }

    [Fact]
    public async Task Harmless_mistakes_come_back_as_the_problems_the_code_builds()
    {
        var plateType = (await api.Post("web/plate-types/", ApiFixture.PlateType(ApiFixture.Unique("Plate"))))["guid"]!.ToString();
        foreach (var name in new[] { "", new string('x', 51) })
        {
            var response = await _client.PostAsJsonAsync("web/protocols/", ApiFixture.Protocol(name, plateType));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains(ValidationErrorMessage.PROTOCOL_NAME, await response.Content.ReadAsStringAsync());
        }
        var withoutPlateMap = ApiFixture.Protocol(ApiFixture.Unique("Protocol"), plateType);
        withoutPlateMap.Remove("plateMap");
        Assert.Equal(HttpStatusCode.BadRequest, (await _client.PostAsJsonAsync("web/protocols/", withoutPlateMap)).StatusCode);

        // deleting its plate type takes the protocol's plate map with it: no new version can be made of it
        var orphan = (await api.Post("web/protocols/", ApiFixture.Protocol(ApiFixture.Unique("Orphan"), plateType)))["id"]!.ToString();
        await api.Post($"web/Operations/?protocolId={orphan}", new { type = "delay", name = "delay", displayName = "Delay", ordinal = 1, duration = 2000 });
        await api.Json(await _client.SendAsync(new(HttpMethod.Delete, "web/plate-types/") { Content = JsonContent.Create(new[] { plateType }) }));
        foreach (var response in new[] { await _client.GetAsync($"web/protocols/{orphan}/latest-version"), await _client.PostAsync($"web/protocols/{orphan}/duplicate/{ApiFixture.Unique("Copy")}", null) })
            Assert.Equal(ValidationErrorMessage.INVALID_DATA, (await response.Content.ReadFromJsonAsync<JsonNode>())!["errors"]![0]!["description"]!.ToString());

        foreach (var (url, text) in new[] { ($"web/protocols/{Guid.NewGuid()}", ValidationErrorMessage.PROTOCOL_NOTFOUND), ($"web/plate-types/{Guid.NewGuid()}", ValidationErrorMessage.PLATETYPE_NOTFOUND), ("web/screens/999999", ValidationErrorMessage.SCREEN_NOTFOUND) })
        {
            var response = await _client.GetAsync(url);
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Equal(text, (await response.Content.ReadFromJsonAsync<JsonNode>())!["errors"]![0]!["description"]!.ToString());
        }
    }
}
