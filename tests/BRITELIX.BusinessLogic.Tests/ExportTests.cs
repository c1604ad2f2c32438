using System.Text;
using System.Text.RegularExpressions;
using BRITELIX.BusinessLogic.Export;
using BRITELIX.BusinessLogic.Export.Utilities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Exports;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.EnumTypes;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BRITELIX.BusinessLogic.Tests;

// One class: the exporters share the static ListExtensions.Delimiter, so these run one after another.
public class ExportTests
{
    [Fact]
    public void List_helpers_join_items_with_the_export_delimiter()
    {
        ListExtensions.Delimiter = Delimiter.SEMICOLON;
        var lines = new List<string>()
            .AddRow("Label")
            .AddRow("Height", 12, null, "")
            .AddRow("Skipped", null, null)
            .AddItems("A1", null, "x,y")
            .AddNull();

        Assert.Equal(["Label", "Height;12", "A1;;\"x,y\"", null], lines);

        ListExtensions.Delimiter = Delimiter.TAB;
        Assert.Equal("Well\t1", new List<string>().AddRow("Well", 1).Single());
    }

    [Fact]
    public void Plate_export_puts_each_well_result_in_its_cell_with_the_requested_delimiter()
    {
        var fi = new OperationDto
        {
            Id = 7, Ordinal = 1, Name = "fi", DisplayName = "FI 1", Type = OperationType.FI_MONO,
            Attributes = new FluorescenceIntensityDto { MeasurementType = MeasurementType.SINGLE, Mode = new MeasurementMode { Type = MeasurementModeType.STANDARD } }
        };
        var screen = new ScreenDto
        {
            StartedAt = "2025-01-01 10:00:00",
            Protocol = new ProtocolDto { Name = "Demo", PlateType = new PlateTypeDto { WellsX = 3, WellsY = 2 }, MeasurementSequenceDtos = new List<OperationDto> { fi } },
            Results =
            [
                new() { OperationId = 7, Iteration = 1, WellX = 1, WellY = 1, Result = 1200.4 },
                new() { OperationId = 7, Iteration = 1, WellX = 3, WellY = 2, Result = 3400 },
                new() { OperationId = 8, Iteration = 1, WellX = 2, WellY = 1, Result = 99 },
            ]
        };
        var request = new ExportRequestDto { Options = { Type = ExportType.PLATE, Format = ExportFormat.CSV, Layout = ExportLayoutType.DATAONLY, Delimiter = Delimiter.SEMICOLON } };

        var csv = new ExportGenerator("UTC").Export(request, screen, []);
        Assert.Equal(["1200;-;-", "-;-;3400"], csv.Where(line => line != null));

        request.Options.Format = ExportFormat.PDF;
        Assert.Equal(csv, new ExportGenerator("UTC").Export(request, screen, []));
    }

    [Fact]
    public void Pdf_report_holds_the_text_of_the_lines_and_splits_wide_tables()
    {
        ListExtensions.Delimiter = Delimiter.COMMA;
        var lines = new List<string> { "Measurement results", null, "Well,Value", "A1,1200", "B2,3400", null, "Row,c1,c2,c3,c4,c5,c6,c7,c8,c9,c10,c11" };

        var text = PdfText(new PDFReportGenerator(new Env()).GenerateReport("run-42", lines, "Export for Demo"));

        foreach (var part in new[] { "Protocol Report", "run-42", "Measurement results", "Well", "A1", "1200", "B2", "3400", "c9", "c11", "Export for Demo", "Page 1 of 1" })
            Assert.Contains(part, string.Concat(text));
        Assert.Equal(2, text.Count(s => s == "Row"));
    }

    // The strings of the pages' text operators (PDFsharp draws word by word, WinAnsi-encoded).
    private static List<string> PdfText(byte[] pdf)
    {
        using var document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import);
        return document.Pages.Cast<PdfPage>()
            .SelectMany(page => Regex.Matches(Encoding.Latin1.GetString(page.Contents.CreateSingleContent().Stream.UnfilteredValue), @"\((.*?)\) Tj"))
            .Select(match => match.Groups[1].Value).ToList();
    }

    private sealed class Env : IWebHostEnvironment
    {
        public string WebRootPath { get; set; } = AppContext.BaseDirectory;
        public IFileProvider WebRootFileProvider { get; set; } = null!;
        public string ApplicationName { get; set; } = "tests";
        public IFileProvider ContentRootFileProvider { get; set; } = null!;
        public string ContentRootPath { get; set; } = AppContext.BaseDirectory;
        public string EnvironmentName { get; set; } = "Development";
    }
}
