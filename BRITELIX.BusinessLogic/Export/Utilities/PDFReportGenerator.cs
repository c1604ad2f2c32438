/*
 * Turns a list of CSV text lines into a PDF byte array with QuestPDF. GenerateReport sets up an A4
 * page with a header, a content area and a footer. The header shows an optional logo read from the
 * web root plus the file name. The content is produced by ParseAndChunkCsvContent, which splits
 * the CSV into blank-line-separated blocks, then SplitWideBlock cuts each block into slices of at
 * most ten columns. ComposeContent draws each slice as its own bordered table. The footer shows
 * the caller's text and "Page X of Y".
 */
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.AspNetCore.Hosting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Globalization;

namespace BRITELIX.BusinessLogic.Export.Utilities
{
    public class PDFReportGenerator
    {
        /// <summary>
        /// Used only to locate the web root folder that holds the logo image.
        /// </summary>
        private readonly IWebHostEnvironment _env;

        public PDFReportGenerator(IWebHostEnvironment env)
        {
            _env = env;
        }

        public byte[] GenerateReport(string fileName, List<string> pdfContent, string footerContent)
        {
            // Declares one page layout, which QuestPDF flows over as many physical pages as the
            // content needs, and returns the finished PDF as bytes.
            return Document.Create(document =>
            {
                document.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(25);
                    page.DefaultTextStyle(x => x.FontSize(10).FontFamily("Arial"));

                    page.Header().Element(container => ComposeHeader(container, fileName));
                    page.Content().Element(container => ComposeContent(container, pdfContent));
                    page.Footer().Element(container => ComposeFooter(container, footerContent));
                });
            }).GeneratePdf();
        }

        private void ComposeHeader(IContainer container, string fileName)
        {
            container.Background(Colors.Grey.Lighten4).Padding(10).Column(column =>
            {
                column.Item().Row(row =>
                {
                    // An empty array means the logo file is missing, so the left slot is left
                    // blank.
                    var logoBytes = GetLogo();

                    var logoContainer = row.ConstantItem(150).Height(50).AlignMiddle();
                    if (logoBytes.Length > 0)
                        logoContainer.Image(logoBytes).FitHeight();

                    row.RelativeItem().AlignMiddle().Column(titleColumn =>
                    {
                        titleColumn.Item().AlignCenter().Text("Protocol Report").FontSize(16).SemiBold().FontColor(Colors.Blue.Darken2);
                        titleColumn.Item().AlignCenter().PaddingTop(4).Text(fileName).FontSize(11).Italic().FontColor(Colors.Grey.Darken2);
                    });

                    // Empty slot the same width as the logo slot, so the title column stays
                    // centred on the page.
                    row.ConstantItem(150).Height(50);
                });

                column.Item().PaddingTop(5).LineHorizontal(1).LineColor(Colors.Grey.Lighten1);
            });
        }

        private void ComposeContent(IContainer container, List<string> csvContent)
        {
            var blocks = ParseAndChunkCsvContent(csvContent, maxColsPerBlock: 10);

            container.Padding(10).Column(column =>
            {
                foreach (var block in blocks)
                {
                    if (block.Count == 0) continue;

                    bool nextLineIsTableHeader = true;
                    bool alternate = false;
                    // The table is as wide as the longest row in the block; shorter rows are
                    // padded with empty cells below.
                    var cellCount = block.Max(r => r.Length);

                    column.Item().Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            for (int i = 0; i < cellCount; i++)
                                columns.RelativeColumn();
                        });

                        foreach (var rowCells in block)
                        {
                            // A row with a single non-blank value is treated as a section caption.
                            // It is drawn once, spanning every column, in header style.
                            bool isSingleCell = rowCells.Length == 1 && !string.IsNullOrWhiteSpace(rowCells[0]);
                            bool isHeaderStyle = nextLineIsTableHeader || isSingleCell;

                            int cellsToDraw = isSingleCell ? 1 : cellCount;
                            for (int i = 0; i < cellsToDraw; i++)
                            {
                                // Fills the missing trailing cells of a short row with empty
                                // strings.
                                var cellValue = i < rowCells.Length ? rowCells[i] : string.Empty;

                                var cell = table.Cell();
                                if (isSingleCell)
                                    cell = cell.ColumnSpan((uint)cellCount);

                                cell
                                    .Background(isHeaderStyle ? Colors.Grey.Lighten2 : alternate ? Colors.Grey.Lighten4 : Colors.White)
                                    .Border(1)
                                    .BorderColor(Colors.Grey.Lighten1)
                                    .Padding(5)
                                    .Text(text =>
                                    {
                                        var txt = text.Span(cellValue)
                                            .FontSize(isHeaderStyle ? 11 : 10)
                                            .FontColor(isHeaderStyle ? Colors.Grey.Darken3 : Colors.Black);

                                        if (isHeaderStyle)
                                            txt.SemiBold();
                                    });
                            }

                            // Header-style rows reset striping, so the first body row after any
                            // header is white. Example: header, body (white), body (light grey),
                            // caption, body (white).
                            alternate = !isHeaderStyle && !alternate;
                            nextLineIsTableHeader = false; // reset header flag after first row
                        }
                    });

                    // Added after every block, including the last one.
                    column.Item().Height(20); // spacing between blocks
                }
            });
        }

        private void ComposeFooter(IContainer container, string footerContent)
        {
            container.Background(Colors.Grey.Lighten4).Padding(8).Column(column =>
            {
                column.Item().LineHorizontal(1).LineColor(Colors.Grey.Lighten1);

                column.Item().Height(25).Row(row =>
                {
                    // Footer text on the left half of the row, page counter on the right half.
                    row.RelativeItem().AlignLeft().AlignMiddle().Text(footerContent)
                        .FontSize(9).FontColor(Colors.Grey.Darken1);

                    row.RelativeItem().AlignRight().AlignMiddle().Text(text =>
                    {
                        text.Span("Page ").FontSize(9).FontColor(Colors.Grey.Darken1);
                        text.CurrentPageNumber().FontSize(9).FontColor(Colors.Grey.Darken1);
                        text.Span(" of ").FontSize(9).FontColor(Colors.Grey.Darken1);
                        text.TotalPages().FontSize(9).FontColor(Colors.Grey.Darken1);
                    });
                });
            });
        }

        private byte[] GetLogo()
        {
            // Looks for images/fenravio_logo.png under the web root; it is read again on each
            // call.
            var logoPath = Path.Combine(_env.WebRootPath, "images", "fenravio_logo.png");
            if (!File.Exists(logoPath))
                return [];
            return File.ReadAllBytes(logoPath);
        }


        private List<List<string[]>> ParseAndChunkCsvContent(List<string> csvContent, int maxColsPerBlock = 10)
        {
            var blocks = new List<List<string[]>>();
            var currentBlock = new List<string[]>();

            // Joins the lines with newlines before parsing, so a quoted field may contain commas
            // or line breaks. Null lines become empty lines, and those empty lines act as block
            // separators.
            using var sr = new StringReader(string.Join(Environment.NewLine, csvContent.Select(line => line ?? string.Empty)));
            // The first row is read as data rather than as a header record. Blank lines are kept
            // as records so they can end a block. With BadDataFound set to null, malformed quoting
            // does not throw.
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = false,
                IgnoreBlankLines = false,
                BadDataFound = null
            };

            using var csv = new CsvReader(sr, csvConfig);

            while (csv.Read())
            {
                var rowValues = new List<string>();
                int index = 0;

                // Reads fields by index until none is left, so each row keeps its own length.
                while (csv.TryGetField<string>(index, out var field))
                {
                    rowValues.Add(field ?? string.Empty);
                    index++;
                }

                bool isBlank = rowValues.All(string.IsNullOrWhiteSpace);
                if (isBlank)
                {
                    if (currentBlock.Any())
                    {
                        // AddRange runs the iterator to completion and each chunk is a new list,
                        // so clearing currentBlock afterwards does not empty the stored chunks.
                        blocks.AddRange(SplitWideBlock(currentBlock, maxColsPerBlock));
                        currentBlock.Clear();
                    }
                }
                else
                {
                    currentBlock.Add(rowValues.ToArray());
                }
            }

            // Flushes the last block when the input does not end with a blank line.
            if (currentBlock.Any())
            {
                blocks.AddRange(SplitWideBlock(currentBlock, maxColsPerBlock));
            }

            return blocks;
        }

        /// <summary>
        /// Cuts a block into column ranges of maxColsAllowed. Every range after the first is
        /// prefixed with the row's first value so it keeps its row label. Example with 23 columns
        /// and a limit of 10: columns 0–9, then label plus 10–19 (11 cells), then label plus 20–22
        /// (4 cells).
        /// </summary>
        private IEnumerable<List<string[]>> SplitWideBlock(List<string[]> block, int maxColsAllowed)
        {
            if (block == null || block.Count == 0)
                yield break;

            int totalCols = block.Max(r => r.Length);

            for (int start = 0; start < totalCols; start += maxColsAllowed)
            {
                bool isFirstChunk = start == 0;
                int end = Math.Min(start + maxColsAllowed, totalCols);

                yield return block.Select(row =>
                {
                    // A row shorter than start gives an empty slice, so later chunks hold only its
                    // first value. ComposeContent then draws that as a spanning caption row.
                    var slice = row.Skip(start).Take(end - start).ToArray();
                    return isFirstChunk
                        ? slice.ToArray()
                        : new[] { row[0] }.Concat(slice).ToArray();
                }).ToList();
            }
        }

    }

}
