// Stands in for QuestPDF (not served by the package registry): the layout elements behind the fluent calls, drawn through PDFsharp.
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements
{
    internal sealed class RenderContext
    {
        public XGraphics Graphics;
        public TextStyle DefaultStyle = new();
        public int PageNumber;
        public int TotalPages;

        public static XColor Color(string hex) => XColor.FromArgb(
            Convert.ToInt32(hex.Substring(1, 2), 16), Convert.ToInt32(hex.Substring(3, 2), 16), Convert.ToInt32(hex.Substring(5, 2), 16));
    }

    /// <summary>Measure gives the natural size inside the space offered; Draw paints into the box it is given.
    /// Pieces splits an element at the places where the content may go on to a new page (column items, table rows).</summary>
    internal abstract class Element
    {
        public abstract XSize Measure(RenderContext ctx, double width, double height);
        public abstract void Draw(RenderContext ctx, double x, double y, double width, double height);
        public virtual IEnumerable<Element> Pieces() => [this];
    }

    internal class Slot : Element, IContainer
    {
        public Element Child;
        public Element Owner;

        public T Put<T>(T element) where T : Element { Child = element; return element; }
        public override XSize Measure(RenderContext ctx, double width, double height) => Child?.Measure(ctx, width, height) ?? new XSize(0, 0);
        public override void Draw(RenderContext ctx, double x, double y, double width, double height) => Child?.Draw(ctx, x, y, width, height);
        public override IEnumerable<Element> Pieces() => Child?.Pieces() ?? [];
    }

    internal sealed class CellSlot : Slot, ITableCellContainer
    {
        public int Span = 1;
    }

    internal abstract class Wrapper : Element
    {
        public readonly Slot Inner = new();
        protected Wrapper() { Inner.Owner = this; }
        public override XSize Measure(RenderContext ctx, double width, double height) => Inner.Measure(ctx, width, height);
        public override void Draw(RenderContext ctx, double x, double y, double width, double height) => Inner.Draw(ctx, x, y, width, height);
    }

    internal sealed class Spacer(double height) : Element
    {
        public override XSize Measure(RenderContext ctx, double width, double h) => new(0, height);
        public override void Draw(RenderContext ctx, double x, double y, double width, double h) { }
    }

    internal sealed class Padding : Wrapper
    {
        public double Left, Top, Right, Bottom;

        public override XSize Measure(RenderContext ctx, double width, double height)
        {
            var size = Inner.Measure(ctx, width - Left - Right, height - Top - Bottom);
            return new XSize(size.Width + Left + Right, size.Height + Top + Bottom);
        }

        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
            => Inner.Draw(ctx, x + Left, y + Top, width - Left - Right, height - Top - Bottom);

        // Split content keeps its side padding on every piece; the top and bottom padding become spacers.
        public override IEnumerable<Element> Pieces()
        {
            var inner = Inner.Pieces().ToList();
            if (inner.Count <= 1)
                return [this];
            return inner.Select(piece => (Element)new Padding { Left = Left, Right = Right, Inner = { Child = piece } })
                .Prepend(new Spacer(Top)).Append(new Spacer(Bottom));
        }
    }

    internal sealed class Background(string color) : Wrapper
    {
        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
        {
            ctx.Graphics.DrawRectangle(new XSolidBrush(RenderContext.Color(color)), x, y, width, height);
            Inner.Draw(ctx, x, y, width, height);
        }
    }

    internal sealed class Border(double thickness) : Wrapper
    {
        public string Color = "#000000";

        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
        {
            Inner.Draw(ctx, x, y, width, height);
            if (thickness > 0)
                ctx.Graphics.DrawRectangle(new XPen(RenderContext.Color(Color), thickness), x, y, width, height);
        }
    }

    internal sealed class FixedHeight(double fixedHeight) : Wrapper
    {
        public override XSize Measure(RenderContext ctx, double width, double height)
            => new(Inner.Measure(ctx, width, fixedHeight).Width, fixedHeight);

        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
            => Inner.Draw(ctx, x, y, width, fixedHeight);
    }

    /// <summary>Places its content at its natural size: Horizontal/Vertical 0 = left/top, 0.5 = centre, 1 = right/bottom, null = stretch.</summary>
    internal sealed class Align : Wrapper
    {
        public double? Horizontal, Vertical;

        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
        {
            var size = Inner.Measure(ctx, width, height);
            var w = Horizontal == null ? width : Math.Min(size.Width, width);
            var h = Vertical == null ? height : Math.Min(size.Height, height);
            Inner.Draw(ctx, x + (width - w) * (Horizontal ?? 0), y + (height - h) * (Vertical ?? 0), w, h);
        }
    }

    internal sealed class Column : Element
    {
        public readonly List<Slot> Items = [];

        public override XSize Measure(RenderContext ctx, double width, double height)
        {
            var sizes = Items.Select(i => i.Measure(ctx, width, height)).ToList();
            return new XSize(sizes.Select(s => s.Width).DefaultIfEmpty(0).Max(), sizes.Sum(s => s.Height));
        }

        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
        {
            foreach (var item in Items)
            {
                var h = item.Measure(ctx, width, height).Height;
                item.Draw(ctx, x, y, width, h);
                y += h;
            }
        }

        public override IEnumerable<Element> Pieces() => Items.SelectMany(i => i.Pieces());
    }

    internal sealed class Row : Element
    {
        public readonly List<(Slot Slot, double? Constant, double Relative)> Items = [];

        private double[] Widths(double width)
        {
            var rest = Math.Max(0, width - Items.Sum(i => i.Constant ?? 0));
            var relative = Items.Where(i => i.Constant == null).Sum(i => i.Relative);
            return Items.Select(i => i.Constant ?? (relative > 0 ? rest * i.Relative / relative : 0)).ToArray();
        }

        public override XSize Measure(RenderContext ctx, double width, double height)
        {
            var widths = Widths(width);
            return new XSize(width, Items.Select((i, n) => i.Slot.Measure(ctx, widths[n], height).Height).DefaultIfEmpty(0).Max());
        }

        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
        {
            var widths = Widths(width);
            for (var n = 0; n < Items.Count; n++)
            {
                Items[n].Slot.Draw(ctx, x, y, widths[n], height);
                x += widths[n];
            }
        }
    }

    internal sealed class Table : Element
    {
        public readonly List<double> Columns = [];
        public readonly List<CellSlot> Cells = [];

        /// <summary>Cells fill the rows left to right; a cell that no longer fits starts the next row.</summary>
        private List<TableRow> Rows()
        {
            var rows = new List<TableRow>();
            var column = Columns.Count;
            foreach (var cell in Cells)
            {
                if (column + cell.Span > Columns.Count || rows.Count == 0)
                {
                    rows.Add(new TableRow(this));
                    column = 0;
                }
                rows[^1].Cells.Add((cell, column));
                column += cell.Span;
            }
            return rows;
        }

        public double Offset(double width, int column) => width * Columns.Take(column).Sum() / Columns.Sum();

        public override XSize Measure(RenderContext ctx, double width, double height)
            => new(width, Rows().Sum(r => r.Measure(ctx, width, height).Height));

        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
        {
            foreach (var row in Rows())
            {
                var h = row.Measure(ctx, width, height).Height;
                row.Draw(ctx, x, y, width, h);
                y += h;
            }
        }

        public override IEnumerable<Element> Pieces() => Rows();
    }

    internal sealed class TableRow(Table table) : Element
    {
        public readonly List<(CellSlot Cell, int Column)> Cells = [];

        private double CellWidth(double width, (CellSlot Cell, int Column) c)
            => table.Offset(width, c.Column + c.Cell.Span) - table.Offset(width, c.Column);

        public override XSize Measure(RenderContext ctx, double width, double height)
            => new(width, Cells.Select(c => c.Cell.Measure(ctx, CellWidth(width, c), height).Height).DefaultIfEmpty(0).Max());

        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
        {
            foreach (var c in Cells)
                c.Cell.Draw(ctx, x + table.Offset(width, c.Column), y, CellWidth(width, c), height);
        }
    }

    internal sealed class Image : Element
    {
        private readonly XImage _image;
        public bool FitHeight;

        public Image(byte[] data)
        {
            if (data is { Length: > 0 })
                _image = XImage.FromStream(new MemoryStream(data));
        }

        public override XSize Measure(RenderContext ctx, double width, double height)
        {
            if (_image == null)
                return new XSize(0, 0);
            var aspect = (double)_image.PixelWidth / _image.PixelHeight;
            if (FitHeight && !double.IsInfinity(height) && height * aspect <= width)
                return new XSize(height * aspect, height);
            return new XSize(width, width / aspect);
        }

        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
        {
            var size = Measure(ctx, width, height);
            if (_image != null)
                ctx.Graphics.DrawImage(_image, x, y, size.Width, size.Height);
        }
    }

    internal sealed class Line(double thickness) : Element
    {
        public string Color = "#000000";

        public override XSize Measure(RenderContext ctx, double width, double height) => new(width, thickness);

        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
            => ctx.Graphics.DrawLine(new XPen(RenderContext.Color(Color), thickness), x, y + thickness / 2, x + width, y + thickness / 2);
    }

    internal enum SpanKind { Text, PageNumber, TotalPages }

    internal sealed class Span
    {
        public string Text;
        public SpanKind Kind;
        public float? Size;
        public string Color;
        public bool Bold, Italic;

        public string Resolve(RenderContext ctx) => Kind switch
        {
            SpanKind.PageNumber => ctx.PageNumber.ToString(),
            SpanKind.TotalPages => ctx.TotalPages.ToString(),
            _ => Text ?? string.Empty
        };

        public XFont Font(RenderContext ctx) => new(ctx.DefaultStyle.Family, Size ?? ctx.DefaultStyle.Size,
            (Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (Italic ? XFontStyleEx.Italic : XFontStyleEx.Regular));
    }

    /// <summary>Spans laid out in words, wrapped at the width; a word wider than the line is broken between characters.</summary>
    internal sealed class Text : Element
    {
        public readonly List<Span> Spans = [];

        private sealed record Word(string Text, XFont Font, string Color, double X);

        private sealed class TextLine
        {
            public readonly List<Word> Words = [];
            public double Width, Trimmed, Height;
        }

        private List<TextLine> Layout(RenderContext ctx, double width)
        {
            var lines = new List<TextLine> { new() };
            foreach (var span in Spans)
            {
                var font = span.Font(ctx);
                lines[^1].Height = Math.Max(lines[^1].Height, font.GetHeight());
                foreach (Match token in Regex.Matches(span.Resolve(ctx), @"\n|\S+[^\S\n]*|[^\S\n]+"))
                {
                    if (token.Value == "\n")
                    {
                        lines.Add(new TextLine { Height = font.GetHeight() });
                        continue;
                    }
                    foreach (var piece in Break(ctx, token.Value, font, width))
                    {
                        var full = ctx.Graphics.MeasureString(piece, font).Width;
                        var trimmed = ctx.Graphics.MeasureString(piece.TrimEnd(), font).Width;
                        var line = lines[^1];
                        if (line.Words.Count > 0 && line.Width + trimmed > width)
                        {
                            if (string.IsNullOrWhiteSpace(piece))
                                continue;
                            lines.Add(line = new TextLine());
                        }
                        line.Words.Add(new Word(piece, font, span.Color ?? "#000000", line.Width));
                        line.Trimmed = line.Width + trimmed;
                        line.Width += full;
                        line.Height = Math.Max(line.Height, font.GetHeight());
                    }
                }
            }
            return lines;
        }

        private static IEnumerable<string> Break(RenderContext ctx, string word, XFont font, double width)
        {
            var start = 0;
            for (var end = 1; end < word.Length; end++)
            {
                if (ctx.Graphics.MeasureString(word[start..(end + 1)].TrimEnd(), font).Width > width && !char.IsWhiteSpace(word[end]))
                {
                    yield return word[start..end];
                    start = end;
                }
            }
            yield return word[start..];
        }

        public override XSize Measure(RenderContext ctx, double width, double height)
        {
            if (Spans.Count == 0)
                return new XSize(0, 0);
            var lines = Layout(ctx, width);
            return new XSize(lines.Max(l => l.Trimmed), lines.Sum(l => l.Height));
        }

        public override void Draw(RenderContext ctx, double x, double y, double width, double height)
        {
            if (Spans.Count == 0)
                return;
            foreach (var line in Layout(ctx, width))
            {
                foreach (var word in line.Words)
                    ctx.Graphics.DrawString(word.Text, word.Font, new XSolidBrush(RenderContext.Color(word.Color)), x + word.X, y, XStringFormats.TopLeft);
                y += line.Height;
            }
        }
    }
}
