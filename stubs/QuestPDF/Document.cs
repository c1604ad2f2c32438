// Stands in for QuestPDF (not served by the package registry): lays the pages out and draws them through PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    public sealed class Document : IDocumentContainer
    {
        private readonly List<PageDescriptor> _pages = [];

        private Document() { }

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var document = new Document();
            handler(document);
            return document;
        }

        void IDocumentContainer.Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            _pages.Add(page);
        }

        /// <summary>Measures header and footer, fills each sheet top to bottom with the content's pieces (column items,
        /// table rows) and starts a new sheet where the next piece does not fit; then draws every sheet with its page number.</summary>
        public byte[] GeneratePdf()
        {
            SystemFontResolver.Install();
            var ctx = new RenderContext();
            var sheets = new List<(PageDescriptor Page, List<(Element Piece, double Height)> Pieces)>();

            foreach (var page in _pages)
            {
                ctx.DefaultStyle = page.Style;
                using var measure = XGraphics.CreateMeasureContext(new XSize(page.PageSize.Width, page.PageSize.Height), XGraphicsUnit.Point, XPageDirection.Downwards);
                ctx.Graphics = measure;
                var (width, contentHeight) = Frame(ctx, page, out _, out _);
                var current = new List<(Element, double)>();
                var used = 0d;
                foreach (var piece in page.ContentSlot.Pieces())
                {
                    var height = piece.Measure(ctx, width, contentHeight).Height;
                    if (used > 0 && used + height > contentHeight)
                    {
                        sheets.Add((page, current));
                        current = [];
                        used = 0;
                    }
                    current.Add((piece, height));
                    used += height;
                }
                sheets.Add((page, current));
            }

            ctx.TotalPages = sheets.Count;
            var pdf = new PdfDocument();
            foreach (var (page, pieces) in sheets)
            {
                ctx.PageNumber++;
                ctx.DefaultStyle = page.Style;
                var pdfPage = pdf.AddPage();
                pdfPage.Width = XUnit.FromPoint(page.PageSize.Width);
                pdfPage.Height = XUnit.FromPoint(page.PageSize.Height);
                using var graphics = XGraphics.FromPdfPage(pdfPage);
                ctx.Graphics = graphics;

                var (width, _) = Frame(ctx, page, out var headerHeight, out var footerHeight);
                var margin = page.MarginSize;
                page.HeaderSlot.Draw(ctx, margin, margin, width, headerHeight);
                var y = margin + headerHeight;
                foreach (var (piece, height) in pieces)
                {
                    piece.Draw(ctx, margin, y, width, height);
                    y += height;
                }
                page.FooterSlot.Draw(ctx, margin, page.PageSize.Height - margin - footerHeight, width, footerHeight);
            }

            using var stream = new MemoryStream();
            pdf.Save(stream, false);
            return stream.ToArray();
        }

        private static (double Width, double ContentHeight) Frame(RenderContext ctx, PageDescriptor page, out double headerHeight, out double footerHeight)
        {
            var width = page.PageSize.Width - 2 * page.MarginSize;
            headerHeight = page.HeaderSlot.Measure(ctx, width, double.PositiveInfinity).Height;
            footerHeight = page.FooterSlot.Measure(ctx, width, double.PositiveInfinity).Height;
            return (width, page.PageSize.Height - 2 * page.MarginSize - headerHeight - footerHeight);
        }
    }

    /// <summary>PDFsharp needs a font resolver off Windows: every family (the report asks for Arial) is drawn with
    /// DejaVu Sans from Debian's fonts-dejavu-core; italics are slanted by PDFsharp.</summary>
    internal sealed class SystemFontResolver : IFontResolver
    {
        private const string FontFolder = "/usr/share/fonts/truetype/dejavu";
        private static readonly object Gate = new();

        public static void Install()
        {
            lock (Gate)
                GlobalFontSettings.FontResolver ??= new SystemFontResolver();
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            => new(bold ? "DejaVuSans-Bold" : "DejaVuSans", false, italic);

        public byte[] GetFont(string faceName)
        {
            var path = Path.Combine(FontFolder, faceName + ".ttf");
            if (!File.Exists(path))
                throw new FileNotFoundException($"Font {path} is missing; install the Debian package fonts-dejavu-core.", path);
            return File.ReadAllBytes(path);
        }
    }
}
