// Stands in for QuestPDF (not served by the package registry): the members PDFReportGenerator calls, drawn through PDFsharp.
namespace QuestPDF.Infrastructure
{
    /// <summary>A place in the layout that takes one element; the fluent methods in QuestPDF.Fluent fill it.</summary>
    public interface IContainer { }

    public interface ITableCellContainer : IContainer { }

    public interface IDocumentContainer
    {
        void Page(Action<Fluent.PageDescriptor> handler);
    }

    public sealed record TextStyle
    {
        internal float Size { get; init; } = 12;
        internal string Family { get; init; } = "Arial";

        public TextStyle FontSize(float size) => this with { Size = size };
        public TextStyle FontFamily(string family) => this with { Family = family };
    }
}
