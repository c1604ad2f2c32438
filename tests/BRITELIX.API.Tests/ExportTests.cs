using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities.Dtos;
using Microsoft.Extensions.DependencyInjection;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BRITELIX.API.Tests;

/// <summary>
/// Exports of a run with results: a protocol with an absorbance measurement, a calculation (the measurement times 2) and a screen whose mapped wells A1..A3 got
/// results through OperationResultWebBridge.SaveWellResult (as the WebSocketServer stores them)
/// </summary>
[Collection(ApiCollection.Name)]
public class ExportTests(ApiFixture api)
{
    private static Task<(string ProtocolId, string Name, int ScreenId)>? _run;
    private Task<(string ProtocolId, string Name, int ScreenId)> Run() => _run ??= CreateRun();

    private async Task<(string, string, int)> CreateRun()
    {
        var plateTypeId = (await api.Post("web/plate-types/", ApiFixture.PlateType(ApiFixture.Unique("Plate"))))["guid"]!.ToString();
        var definition = ApiFixture.Protocol(ApiFixture.Unique("Export"), plateTypeId);
        definition["plateMap"] = ApiFixture.PlateMap("plate map", plateTypeId, "blank", "unknown", "unknown");
        var protocol = await api.Post("web/protocols/", definition);
        var id = protocol["id"]!.ToString();
        var operation = await api.Post($"web/Operations/?protocolId={id}", new JsonObject
        {
            ["type"] = "abs_mono", ["name"] = "abs_mono", ["displayName"] = "ABS 450", ["ordinal"] = 1, ["measurementType"] = "single",
            ["mode"] = new JsonObject { ["type"] = "standard" }, ["filterModule"] = new JsonObject { ["excitation"] = new JsonObject { ["centralWavelength"] = 450 } },
            ["measurementOrder"] = "left_to_right", ["measurementHeight"] = 9, ["measurementTime"] = 100
        });
        await api.Post($"web/calculations/?protocolId={id}", new { type = "basic", displayName = "Times2", parameters = "Times2", operationX = "abs_mono||1||ABS 450", operationY = "user-defined-value", valueY = "2", @operator = "multiply" });
        protocol = await api.Get($"web/protocols/{id}");
        var screen = await api.Post("web/screens/", new JsonObject
        {
            ["name"] = "Run", ["comments"] = "Export run comment", ["protocolId"] = id, ["protocolVersion"] = protocol["version"]!.DeepClone(), ["protocol"] = protocol,
            ["startedAt"] = "2025-03-01T10:00:00Z", ["endedAt"] = "2025-03-01T10:05:00Z", ["screenState"] = "1", ["deviceSerialNumber"] = "SN-0001"
        });
        var screenId = (int)screen["id"]!;

        using var scope = api.Services.CreateScope();
        var results = Enumerable.Range(1, 3).Select(x => new OperationResultDto
            { ScreenId = screenId, OperationId = (int)operation["id"]!, Iteration = 1, WellX = x, WellY = 1, Result = 0.1 + 0.01 * x }).ToList();
        Assert.True((await scope.ServiceProvider.GetRequiredService<IOperationResultWebBridge>().SaveWellResult(results, CancellationToken.None)).Value);
        return (id, protocol["name"]!.ToString(), screenId);
    }

    private async Task<HttpResponseMessage> Manual(string type, string format, string layout = "standard", string delimiter = "comma", int? screenId = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "web/exports/manual/start") { Content = JsonContent.Create(new
        {
            options = new { type, format, layout, delimiter },
            context = new { screenId = screenId ?? (await Run()).ScreenId, fileName = $"run_{type}", deviceInfo = new { instrumentSerialNumber = "SN-0001" } }
        }) };
        request.Headers.Add("Time-Zone", "Europe/Berlin");
        return await api.Client.SendAsync(request);
    }

    private async Task<string[]> AutoExportIds() => (await api.Get($"web/protocols/{(await Run()).ProtocolId}"))["autoExports"]!.AsArray().Select(e => e!["id"]!.ToString()).ToArray();

    [Fact]
    public async Task Auto_export_definition_is_added_to_the_protocol_and_removed()
    {
        var protocolId = (await Run()).ProtocolId;
        var id = (await api.Post($"web/exports?protocolId={protocolId}", new { fileName = "tmp", filenameParameters = new[] { "device_id" }, type = "list", layoutType = "dataOnly", format = "txt", delimiter = "tab" }))["id"]!.ToString();
        Assert.Contains(id, await AutoExportIds());

        Assert.Equal("true", await (await api.Client.DeleteAsync($"web/exports/{id}?protocolId={protocolId}")).Content.ReadAsStringAsync());
        Assert.DoesNotContain(id, await AutoExportIds());
    }

    [Fact]
    public async Task Manual_csv_and_txt_exports_hold_the_wells_values()
    {
        var response = await Manual("plate", "csv");
        Assert.Equal(("text/csv", "run_plate.csv"), (response.Content.Headers.ContentType!.MediaType, response.Content.Headers.ContentDisposition!.FileName));
        var csv = (await response.Content.ReadAsStringAsync()).Split(Environment.NewLine);
        // the measurement's plate, then the calculation's
        Assert.Equal(["A,0.11,0.12,0.13,-", "A,0.22,0.24,0.26,-"], csv.Where(l => l.StartsWith("A,0.")).Select(l => string.Join(",", l.Split(',')[..5])));
        foreach (var line in new[] { "Run date,2025-03-01 11:00:00", "Operation,Absorbance - ABS 450", "Calculation,Basic - Times2", "Op x,Absorbance - ABS 450", "Serial number,SN-0001", "Export run comment" })
            Assert.Contains(line, csv);

        var txt = await (await Manual("list", "txt", delimiter: "tab")).Content.ReadAsStringAsync();
        Assert.Contains("Well id\tRow\tColumn\tResult", txt);
        Assert.Contains("A03\t1\t3\t0.13\t0.26", txt);
    }

    [Fact]
    public async Task Manual_pdf_export_holds_header_tables_and_page_numbers()
    {
        var response = await Manual("plate", "pdf");
        Assert.Equal("application/pdf", response.Content.Headers.ContentType!.MediaType);
        using var pdf = PdfReader.Open(await response.Content.ReadAsStreamAsync(), PdfDocumentOpenMode.Import);
        // the strings of the pages' text operators: PDFsharp draws word by word, each with its trailing space
        var words = pdf.Pages.Cast<PdfPage>()
            .SelectMany(p => Regex.Matches(Encoding.Latin1.GetString(p.Contents.CreateSingleContent().Stream.UnfilteredValue), @"\((.*?)\) Tj").Select(m => m.Groups[1].Value)).ToList();
        foreach (var part in new[] { "Protocol Report", "run_plate", "Results Absorbance - ABS 450", "Plate map", $"Page 1 of {pdf.PageCount}", $"Page {pdf.PageCount} of {pdf.PageCount}" })
            Assert.Contains(part, string.Concat(words));
        foreach (var value in new[] { "0.11", "0.12", "0.13", "0.22", "0.24", "0.26" })
            Assert.Contains(value, words);
    }

    [Fact]
    public async Task Batch_export_zips_the_protocols_auto_exports_under_generated_names()
    {
        var (protocolId, name, screenId) = await Run();
        await api.Post($"web/exports?protocolId={protocolId}", new { fileName = "plate", filenameParameters = new[] { "protocol_name", "run_date" }, type = "plate", layoutType = "standard", format = "csv", delimiter = "comma" });
        await api.Post($"web/exports?protocolId={protocolId}", new { fileName = "list", filenameParameters = new[] { "device_id" }, type = "list", layoutType = "standard", format = "pdf", delimiter = "comma" });

        var response = await api.Client.PostAsJsonAsync("web/exports/batch/start", new { screenIds = new[] { screenId } });
        Assert.Equal("application/zip", response.Content.Headers.ContentType!.MediaType);
        using var zip = new ZipArchive(await response.Content.ReadAsStreamAsync());
        Assert.Equal([$"{name}_2025MAR01_100000_plate.csv", "SN-0001_list.pdf"], zip.Entries.Select(e => e.FullName).Order());
        using var csv = new StreamReader(zip.GetEntry($"{name}_2025MAR01_100000_plate.csv")!.Open());
        Assert.Contains("A,0.22,0.24,0.26,-", await csv.ReadToEndAsync());
    }

    [Fact]
    public async Task Refused_requests_give_the_codes_problems()
    {
        var protocolId = (await Run()).ProtocolId;
        var noRun = await Manual("plate", "csv", screenId: 99999);
        Assert.Equal(HttpStatusCode.NotFound, noRun.StatusCode);
        Assert.Contains("Screen not found.", await noRun.Content.ReadAsStringAsync());

        var json = await Manual("plate", "json");
        Assert.Equal(HttpStatusCode.InternalServerError, json.StatusCode);
        Assert.Contains("Unsupported file type.", await json.Content.ReadAsStringAsync());

        var noFiles = await api.Client.PostAsJsonAsync("web/exports/batch/start", new { screenIds = new[] { 99999 } });
        Assert.Contains("No files to include in the ZIP.", await noFiles.Content.ReadAsStringAsync());

        Assert.Equal(HttpStatusCode.BadRequest, (await api.Client.PostAsJsonAsync($"web/exports?protocolId={protocolId}", new { type = "list", format = "csv" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await api.Client.DeleteAsync($"web/exports/{Guid.NewGuid()}?protocolId={protocolId}")).StatusCode);
    }
}
