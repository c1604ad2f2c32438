using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities.Dtos;
using Microsoft.Extensions.DependencyInjection;

namespace BRITELIX.API.Tests;

/// <summary>Calculations and their evaluation; the API sends them to the PyReader stand-in on localhost:5005 (CalculationApiAddress).</summary>
[Collection(ApiCollection.Name)]
public class CalculationTests(ApiFixture api)
{
    // Plate: blanks A1 0.10, A2 0.12; standards S1..S6 (B1..B12, two wells each) follow a 5PL (a 0.05, b 1.2, c 3, d 2, g 0.6)
    // above the blank, replicates -/+0.01; the unknown U1 (C1, C2) lies at concentration 5. The kinetic loop's Abs 2 reads A1, B1, C1 three times.
    private static readonly double[] Conc = [0.5, 1, 2, 4, 8, 16];
    private static double F5(double x) => 2.0 + (0.05 - 2.0) / Math.Pow(1 + Math.Pow(x / 3.0, 1.2), 0.6);
    private static double Raw(string well) => (well[0], int.Parse(well[1..])) switch
    {
        ('A', var column) => column == 1 ? 0.10 : 0.12,
        ('B', var column) => F5(Conc[(column - 1) / 2]) + 0.11 + (column % 2 == 1 ? -0.01 : 0.01),
        _ => F5(5) + 0.11,
    };
    private static readonly Dictionary<string, double[]> Kinetic = new() { ["A1"] = [0.10, 0.11, 0.12], ["B1"] = [0.4, 0.5, 0.6], ["C1"] = [1.0, 1.2, 1.4] };
    private static readonly string[] Wells = ["A1", "A2", .. Enumerable.Range(1, 12).Select(c => $"B{c}"), "C1", "C2"];

    private static JsonObject Basic(string name, string source, string factor, string? @operator = "multiply") => new()
    {
        ["type"] = "basic", ["displayName"] = name, ["parameters"] = name, ["operationX"] = source,
        ["operationY"] = "user-defined-value", ["valueY"] = factor, ["operator"] = @operator,
    };

    private static JsonObject StandardCurve(string name, string fit, string source = "abf||1||Abs 1") => new()
    {
        ["type"] = "standard_curve", ["displayName"] = name, ["parameters"] = name, ["operationX"] = source,
        ["fitMethod"] = fit, ["weighting"] = "unweighted", ["titleX"] = "Concentration", ["titleY"] = "OD",
    };

    private static JsonObject[] EachType() =>
    [
        new() { ["type"] = "blank", ["displayName"] = "Blank", ["parameters"] = "Blank", ["operationX"] = "abf||1||Abs 1" },
        Basic("Times2", "abf||1||Abs 1", "2"),
        Basic("Blank100", "blank||1||Blank", "100"),
        new() { ["type"] = "statistic", ["displayName"] = "Stats", ["parameters"] = "Stats", ["operationX"] = "abf||1||Abs 1", ["valueX"] = "S", ["operators"] = new JsonArray("mean", "std", "cv") },
        new() { ["type"] = "kinetic_statistics", ["displayName"] = "Kinetic", ["parameters"] = "Kinetic", ["operationX"] = "abf||1||Abs 2", ["operators"] = new JsonArray("mean", "min", "max") },
        StandardCurve("Linear", "linear_regression"), StandardCurve("Spline", "cubic_spline"), StandardCurve("4PL", "4pl"), StandardCurve("5PL", "5pl"),
    ];

    /// <summary>Least squares by its closed form: slope Sxy/Sxx, intercept mean(y) - slope mean(x).</summary>
    private static (double Slope, double Intercept) LineThrough(IEnumerable<(double X, double Y)> points)
    {
        var p = points.ToList();
        double mx = p.Average(q => q.X), my = p.Average(q => q.Y);
        var slope = p.Sum(q => (q.X - mx) * (q.Y - my)) / p.Sum(q => (q.X - mx) * (q.X - mx));
        return (slope, my - slope * mx);
    }

    /// <summary>The standards as the curve sees them: concentration, reading less the blanks' mean.</summary>
    private static IEnumerable<(double X, double Y)> Standards(params string[] except) =>
        Wells.Where(w => w[0] == 'B' && !except.Contains(w)).Select(w => (Conc[(int.Parse(w[1..]) - 1) / 2], Raw(w) - 0.11));

    private async Task<JsonNode> Evaluate(int screen, string calculation, HttpStatusCode status = HttpStatusCode.OK)
    {
        var response = await api.Client.GetAsync($"web/screens/{screen}/evaluations?calculationId={calculation}");
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == status, $"{calculation}: {(int)response.StatusCode} {text}");
        return JsonNode.Parse(text)!;
    }

    /// <summary>A protocol with the plate map, Abs 1 and a kinetic loop holding Abs 2, and the given calculations.</summary>
    private async Task<string> NewProtocol(JsonObject[] calculations)
    {
        var plateType = new JsonObject { ["guid"] = (await api.Post("web/plate-types/", ApiFixture.PlateType(ApiFixture.Unique("Plate"))))["guid"]!.ToString() };
        JsonObject Group(string well)
        {
            var (type, prefix, index) = well[0] switch { 'A' => ("blank", "B", 1), 'B' => ("standard", "S", (int.Parse(well[1..]) + 1) / 2), _ => ("unknown", "U", 1) };
            var group = new JsonObject { ["type"] = type, ["label"] = $"{prefix}{index}", ["prefix"] = prefix, ["color"] = "#ffffff", ["canIndex"] = true, ["isIndexed"] = true, ["sampleIndex"] = index };
            if (type == "standard") group["concentration"] = Conc[index - 1];
            return group;
        }
        var protocol = await api.Post("web/protocols/", new JsonObject
        {
            ["name"] = ApiFixture.Unique("Calculations"), ["plateFormat"] = 96, ["plateType"] = plateType,
            ["plateMap"] = new JsonObject
            {
                ["name"] = "map", ["plateType"] = plateType.DeepClone(), ["targetFormat"] = new JsonObject { ["row"] = 8, ["column"] = 12 },
                ["definedSampleGroups"] = new JsonArray(Wells.Select(Group).DistinctBy(g => g["label"]!.ToString()).ToArray<JsonNode>()),
                ["map"] = new JsonArray(Wells.Select(w => (JsonNode)new JsonObject { ["key"] = w, ["value"] = Group(w) }).ToArray()),
            },
        });
        var id = protocol["id"]!.ToString();
        JsonObject Absorbance(string name) => new() { ["type"] = "abf", ["name"] = "abf", ["displayName"] = name, ["ordinal"] = 1, ["measurementType"] = "single", ["measurementTime"] = 100 };
        await api.Post($"web/Operations/?protocolId={id}", Absorbance("Abs 1"));
        await api.Post($"web/Operations/?protocolId={id}", new JsonObject
        {
            ["type"] = "plate_kinetic", ["name"] = "plate_kinetic", ["displayName"] = "Kinetic 1", ["ordinal"] = 2,
            ["numberOfIterations"] = 3, ["cycleTime"] = 1000, ["Children"] = new JsonArray(Absorbance("Abs 2")),
        });
        for (var i = 0; i < calculations.Length; i++)
        {
            calculations[i]["ordinal"] = i + 1;
            await api.Post($"web/calculations/?protocolId={id}", calculations[i]);
        }
        return id;
    }

    /// <summary>Runs of the protocol's run version (as the UI starts a run), given their well results the way the WebSocketServer stores them.</summary>
    private async Task<(string Protocol, int[] Screens, Dictionary<string, string> Calculations)> NewRun(JsonObject[] calculations, int runs = 1)
    {
        var protocol = await NewProtocol(calculations);
        var version = await api.Get($"web/protocols/{protocol}/latest-version");
        var operations = version["measurementSequence"]!.AsArray();
        var abs1 = operations.First(o => o!["displayName"]!.ToString() == "Abs 1")!["id"]!.GetValue<int>();
        var abs2 = operations.First(o => o!["displayName"]!.ToString() == "Kinetic 1")!["children"]![0]!["id"]!.GetValue<int>();
        var screens = new int[runs];
        for (var r = 0; r < runs; r++)
        {
            var run = new JsonObject { ["id"] = protocol, ["version"] = version["version"]!.ToString() };
            screens[r] = (await api.Post("web/screens/", new JsonObject
            {
                ["name"] = $"Run {r + 1}", ["comments"] = "", ["screenState"] = 1, ["protocolId"] = protocol,
                ["protocolVersion"] = version["version"]!.ToString(), ["protocol"] = run, ["startTimes"] = new JsonArray(),
            }))["id"]!.GetValue<int>();
            OperationResultDto Result(int operation, int iteration, string well, double value) => new()
            {
                ScreenId = screens[r], OperationId = operation, Iteration = iteration, WellX = int.Parse(well[1..]), WellY = well[0] - 'A' + 1, Result = value, TimeStamp = DateTime.UtcNow,
            };
            // D1 is measured but left out of the plate map: the calculations pass it by
            var results = Wells.Select(w => Result(abs1, 1, w, Raw(w))).Append(Result(abs1, 1, "D1", 0.5))
                .Concat(Kinetic.SelectMany(k => k.Value.Select((value, i) => Result(abs2, i + 1, k.Key, value)))).ToList();
            using var scope = api.Services.CreateScope();
            Assert.True((await scope.ServiceProvider.GetRequiredService<IOperationResultWebBridge>().SaveWellResult(results, CancellationToken.None)).Value);
        }
        return (protocol, screens, version["evaluationSequence"]!.AsArray().ToDictionary(c => c!["displayName"]!.ToString(), c => c!["id"]!.ToString()));
    }

    [Fact]
    public async Task A_calculation_of_each_type_is_created_updated_and_deleted()
    {
        var protocol = await NewProtocol([]);
        foreach (var calculation in EachType())
        {
            var created = await api.Post($"web/calculations/?protocolId={protocol}", calculation);
            calculation["id"] = created["id"]!.ToString();
            calculation["displayName"] = $"Renamed {calculation["displayName"]}";
            Assert.Equal(calculation["id"]!.ToString(), (await api.Post($"web/calculations/?protocolId={protocol}", calculation))["id"]!.ToString());
        }
        var saved = (await api.Get($"web/protocols/{protocol}"))["evaluationSequence"]!.AsArray();
        Assert.Equal(EachType().Select(c => $"Renamed {c["displayName"]}").Order(), saved.Select(c => c!["displayName"]!.ToString()).Order());

        Assert.True((await api.Json(await api.Client.DeleteAsync($"web/calculations/{saved[0]!["id"]}?protocolId={protocol}"))).GetValue<bool>());
        Assert.Equal(saved.Count - 1, (await api.Get($"web/protocols/{protocol}"))["evaluationSequence"]!.AsArray().Count);
    }

    [Fact]
    public async Task Evaluations_give_the_numbers_of_the_maths()
    {
        var (_, screens, calculations) = await NewRun(EachType());
        async Task<JsonNode> Result(string name) => await Evaluate(screens[0], calculations[name]);

        // blank correction; arithmetic on a measurement and on the blank correction's result
        foreach (var (name, expected) in new (string, Func<double, double>)[] { ("Blank", r => r - 0.11), ("Times2", r => r * 2), ("Blank100", r => (r - 0.11) * 100) })
        {
            var data = (await Result(name))["data"]!.AsArray();
            Assert.Equal(Wells.Length, data.Count);
            Assert.All(data, e => Assert.Equal(expected(Raw(e!["coordinates"]!.ToString())), e!["y"]![0]!.GetValue<double>(), 9));
        }

        // statistics per standard group (sample standard deviation, cv in %), kinetic statistics per well
        var stats = (await Result("Stats"))["metrics"]!.AsArray().ToDictionary(m => m!["label"]!.ToString());
        Assert.Equal(6, stats.Count);
        for (var i = 0; i < 6; i++)
        {
            double mean = F5(Conc[i]) + 0.11, sd = Math.Sqrt(2 * 0.01 * 0.01);
            foreach (var (key, expected) in new[] { ("mean", mean), ("std", sd), ("cv", sd / mean * 100) })
            {
                Assert.Equal(expected, stats[$"S{i + 1}"]![key]!.GetValue<double>(), 9);
            }
        }
        var kinetic = (await Result("Kinetic"))["metrics"]!.AsArray();
        Assert.All(kinetic, m => Assert.Equal(Kinetic[m!["label"]!.ToString()].Average(), m!["mean"]!.GetValue<double>(), 9));
        Assert.Equal(1.4, kinetic.Single(m => m!["label"]!.ToString() == "C1")!["max"]!.GetValue<double>());

        // standard curves: linear by its closed form
        var (slope, intercept) = LineThrough(Standards());
        var linear = (await Result("Linear"))["function"]!;
        Assert.Equal(slope, linear["a"]!.GetValue<double>(), 9);
        Assert.Equal(intercept, linear["b"]!.GetValue<double>(), 9);

        // the natural cubic spline passes through each standard's mean
        Assert.All((await Result("Spline"))["standardDataTable"]!.AsArray().SelectMany(g => g!["dataPoints"]!.AsArray()),
            p => Assert.Equal(F5(p!["xValue"]!.GetValue<double>()), p!["curveY"]!.GetValue<double>(), 9));

        // 4PL: a least-squares optimum (its RSS as reported; moving any parameter a little raises it)
        var fourPl = await Result("4PL");
        var p4 = new[] { "a", "b", "c", "d" }.Select(k => fourPl["function"]![k]!.GetValue<double>()).ToArray();
        double Rss(double[] p) => Standards().Sum(s => Math.Pow(s.Y - (p[3] + (p[0] - p[3]) / (1 + Math.Pow(s.X / p[2], p[1]))), 2));
        Assert.Equal(Rss(p4), fourPl["metrics"]!["rss"]!.GetValue<double>(), 9);
        for (var k = 0; k < 4; k++)
        {
            Assert.All(new[] { 0.999, 1.001 }, step => Assert.True(Rss(p4.Select((v, j) => j == k ? v * step : v).ToArray()) > Rss(p4)));
        }

        // 5PL finds the curve the standards were made from, and puts the unknown at concentration 5
        var fivePl = await Result("5PL");
        Assert.Equal(new[] { 0.05, 1.2, 3, 2, 0.6 }, new[] { "a", "b", "c", "d", "g" }.Select(k => Math.Round(fivePl["function"]![k]!.GetValue<double>(), 5)).ToArray());
        Assert.All(fivePl["inputDataTable"]!.AsArray().Single(g => g!["identifier"]!.ToString() == "U1")!["dataPoints"]!.AsArray(),
            p => Assert.Equal(5, p!["xPredicted"]!.GetValue<double>(), 5));
    }

    [Fact]
    public async Task An_excluded_well_changes_the_result()
    {
        var (_, screens, calculations) = await NewRun([StandardCurve("Linear", "linear_regression")]);
        async Task<JsonNode> Linear() => await Evaluate(screens[0], calculations["Linear"]);
        JsonNode B1(JsonNode result) => result["standardDataTable"]![0]!["dataPoints"]!.AsArray().Single(p => p!["coordinates"]!.ToString() == "B1")!;
        var wellIds = B1(await Linear())["updatedWells"]!;

        Assert.True((await api.Patch($"web/screens/{screens[0]}/outliers?isExcluded=true", new JsonObject { ["updatedWells"] = wellIds.DeepClone() })).GetValue<bool>());
        var excluded = await Linear();
        Assert.True(B1(excluded)["isExcluded"]!.GetValue<bool>());
        Assert.Equal(LineThrough(Standards(except: "B1")).Slope, excluded["function"]!["a"]!.GetValue<double>(), 9);

        Assert.True((await api.Patch($"web/screens/{screens[0]}/outliers?isExcluded=false", new JsonObject { ["updatedWells"] = wellIds.DeepClone() })).GetValue<bool>());
        Assert.Equal(LineThrough(Standards()).Slope, (await Linear())["function"]!["a"]!.GetValue<double>(), 9);
    }

    [Fact]
    public async Task Evaluations_sent_together_give_the_answer_of_one_at_a_time()
    {
        var (_, screens, calculations) = await NewRun([StandardCurve("Linear", "linear_regression")]);
        var single = (await Evaluate(screens[0], calculations["Linear"])).ToJsonString();
        // the API calls PyReader in parallel through one HttpClient, which reuses its connections
        var together = await Task.WhenAll(Enumerable.Range(0, 50).Select(_ => Evaluate(screens[0], calculations["Linear"])));
        Assert.All(together, answer => Assert.Equal(single, answer.ToJsonString()));
    }

    [Fact]
    public async Task Edited_calculations_of_a_finished_run_give_its_new_results()
    {
        var (protocol, screens, calculations) = await NewRun([Basic("Times", "abf||1||Abs 1", "2")], runs: 2);
        var screen = await api.Get($"web/screens/{screens[0]}");
        var sequence = screen["protocol"]!["evaluationSequence"]!.DeepClone().AsArray();
        sequence[0]!["valueY"] = "3";

        var edited = await api.Patch($"web/screens/{screens[0]}/edit-calculations",
            new JsonObject { ["id"] = protocol, ["version"] = screen["protocolVersion"]!.ToString(), ["evaluationSequence"] = sequence });
        // two runs share the version, so the edited run moves to a version of its own; the other keeps its calculations
        Assert.NotEqual(screen["protocolVersion"]!.ToString(), edited["protocolVersion"]!.ToString());
        var times3 = await Evaluate(screens[0], edited["protocol"]!["evaluationSequence"]![0]!["id"]!.ToString());
        var times2 = await Evaluate(screens[1], calculations["Times"]);
        Assert.Equal(Raw("B3") * 3, times3["data"]!.AsArray().Single(e => e!["coordinates"]!.ToString() == "B3")!["y"]![0]!.GetValue<double>(), 9);
        Assert.Equal(Raw("B3") * 2, times2["data"]!.AsArray().Single(e => e!["coordinates"]!.ToString() == "B3")!["y"]![0]!.GetValue<double>(), 9);
    }

    [Fact]
    public async Task Rejected_input_comes_back_as_the_problem_the_code_builds()
    {
        var (protocol, screens, calculations) = await NewRun([Basic("NoOperator", "abf||1||Abs 1", "2", @operator: null), StandardCurve("OneStandard", "linear_regression", "abf||1||Abs 2")]);

        // PyReader refuses an arithmetic without operator (a failure) and a curve through one standard concentration (a validation error)
        var noOperator = await Evaluate(screens[0], calculations["NoOperator"], HttpStatusCode.BadRequest);
        Assert.Equal(("pyReader_invalidOperator", "failure"), (noOperator["errors"]![0]!["code"]!.ToString(), noOperator["errors"]![0]!["type"]!.ToString()));
        var oneStandard = await Evaluate(screens[0], calculations["OneStandard"], HttpStatusCode.BadRequest);
        Assert.Equal(("pyReader_insufficientDataPoints", "validation"), (oneStandard["errors"]![0]!["code"]!.ToString(), oneStandard["errors"]![0]!["type"]!.ToString()));
        await Evaluate(screens[0], Guid.NewGuid().ToString(), HttpStatusCode.NotFound);

        // a statistic without operators: the protocol's validation refuses the edit of the run's calculations
        var screen = await api.Get($"web/screens/{screens[0]}");
        var statistic = new JsonObject { ["type"] = "statistic", ["displayName"] = "Stats", ["ordinal"] = 1, ["parameters"] = "Stats", ["operationX"] = "abf||1||Abs 1", ["valueX"] = "S", ["operators"] = new JsonArray() };
        var response = await api.Client.PatchAsync($"web/screens/{screens[0]}/edit-calculations", JsonContent.Create(
            new JsonObject { ["id"] = protocol, ["version"] = screen["protocolVersion"]!.ToString(), ["evaluationSequence"] = new JsonArray(statistic) }));
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("'operators Value' must not be empty", await response.Content.ReadAsStringAsync());
    }
}
