// Stands in for QuestPDF (not served by the package registry): the fluent members PDFReportGenerator calls, drawn through PDFsharp.
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    public sealed class PageDescriptor
    {
        internal PageSize PageSize = PageSizes.A4;
        internal float MarginSize;
        internal TextStyle Style = new();
        internal readonly Slot HeaderSlot = new(), ContentSlot = new(), FooterSlot = new();

        public void Size(PageSize size) => PageSize = size;
        public void Margin(float value) => MarginSize = value;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(Style);
        public IContainer Header() => HeaderSlot;
        public IContainer Content() => ContentSlot;
        public IContainer Footer() => FooterSlot;
    }

    public sealed class ColumnDescriptor
    {
        internal readonly Column Column = new();

        public IContainer Item()
        {
            var slot = new Slot { Owner = Column };
            Column.Items.Add(slot);
            return slot;
        }
    }

    public sealed class RowDescriptor
    {
        internal readonly Row Row = new();

        public IContainer ConstantItem(float width) => Add(width, 0);
        public IContainer RelativeItem(float size = 1) => Add(null, size);

        private Slot Add(double? constant, double relative)
        {
            var slot = new Slot { Owner = Row };
            Row.Items.Add((slot, constant, relative));
            return slot;
        }
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        internal readonly Table Table;
        internal TableColumnsDefinitionDescriptor(Table table) => Table = table;

        public void RelativeColumn(float size = 1) => Table.Columns.Add(size);
    }

    public sealed class TableDescriptor
    {
        internal readonly Table Table = new();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Table));

        public ITableCellContainer Cell()
        {
            var cell = new CellSlot { Owner = Table };
            Table.Cells.Add(cell);
            return cell;
        }
    }

    public class TextSpanDescriptor
    {
        internal readonly Span Span;
        internal TextSpanDescriptor(Span span) => Span = span;

        public TextSpanDescriptor FontSize(float size) { Span.Size = size; return this; }
        public TextSpanDescriptor FontColor(string color) { Span.Color = color; return this; }
        public TextSpanDescriptor SemiBold() { Span.Bold = true; return this; }
        public TextSpanDescriptor Italic() { Span.Italic = true; return this; }
    }

    public sealed class TextDescriptor
    {
        internal readonly Text Text = new();

        public TextSpanDescriptor Span(string text) => Add(new Span { Text = text });
        public TextSpanDescriptor CurrentPageNumber() => Add(new Span { Kind = SpanKind.PageNumber });
        public TextSpanDescriptor TotalPages() => Add(new Span { Kind = SpanKind.TotalPages });

        private TextSpanDescriptor Add(Span span)
        {
            Text.Spans.Add(span);
            return new TextSpanDescriptor(span);
        }
    }

    public sealed class ImageDescriptor
    {
        internal readonly Image Image;
        internal ImageDescriptor(Image image) => Image = image;

        public ImageDescriptor FitHeight() { Image.FitHeight = true; return this; }
    }

    public sealed class LineDescriptor
    {
        internal readonly Line Line;
        internal LineDescriptor(Line line) => Line = line;

        public LineDescriptor LineColor(string color) { Line.Color = color; return this; }
    }

    public static class ElementExtensions
    {
        private static IContainer Wrap(IContainer container, Wrapper wrapper) => ((Slot)container).Put(wrapper).Inner;

        public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

        public static IContainer Background(this IContainer container, string color) => Wrap(container, new Background(color));
        public static IContainer Padding(this IContainer container, float value)
            => Wrap(container, new Elements.Padding { Left = value, Top = value, Right = value, Bottom = value });
        public static IContainer PaddingTop(this IContainer container, float value) => Wrap(container, new Elements.Padding { Top = value });
        public static IContainer Height(this IContainer container, float value) => Wrap(container, new FixedHeight(value));
        public static IContainer Border(this IContainer container, float value) => Wrap(container, new Border(value));

        public static IContainer BorderColor(this IContainer container, string color)
        {
            if (((Slot)container).Owner is Border border)
                border.Color = color;
            return container;
        }

        public static IContainer AlignLeft(this IContainer container) => Wrap(container, new Align { Horizontal = 0 });
        public static IContainer AlignCenter(this IContainer container) => Wrap(container, new Align { Horizontal = 0.5 });
        public static IContainer AlignRight(this IContainer container) => Wrap(container, new Align { Horizontal = 1 });
        public static IContainer AlignMiddle(this IContainer container) => Wrap(container, new Align { Vertical = 0.5 });

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        {
            var descriptor = new ColumnDescriptor();
            handler(descriptor);
            ((Slot)container).Put(descriptor.Column);
        }

        public static void Row(this IContainer container, Action<RowDescriptor> handler)
        {
            var descriptor = new RowDescriptor();
            handler(descriptor);
            ((Slot)container).Put(descriptor.Row);
        }

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
        {
            var descriptor = new TableDescriptor();
            handler(descriptor);
            ((Slot)container).Put(descriptor.Table);
        }

        public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
        {
            ((CellSlot)cell).Span = (int)columns;
            return cell;
        }

        public static ImageDescriptor Image(this IContainer container, byte[] imageData)
            => new(((Slot)container).Put(new Image(imageData)));

        public static LineDescriptor LineHorizontal(this IContainer container, float thickness)
            => new(((Slot)container).Put(new Line(thickness)));

        public static TextSpanDescriptor Text(this IContainer container, string text)
        {
            var descriptor = new TextDescriptor();
            ((Slot)container).Put(descriptor.Text);
            return descriptor.Span(text);
        }

        public static void Text(this IContainer container, Action<TextDescriptor> handler)
        {
            var descriptor = new TextDescriptor();
            handler(descriptor);
            ((Slot)container).Put(descriptor.Text);
        }
    }
}
