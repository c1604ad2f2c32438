// Stands in for QuestPDF (not served by the package registry): the members PDFReportGenerator calls, drawn through PDFsharp.
namespace QuestPDF.Helpers
{
    /// <summary>Page size in points (1/72 inch).</summary>
    public sealed record PageSize(float Width, float Height);

    public static class PageSizes
    {
        public static readonly PageSize A4 = new(595.28f, 841.89f);
    }

    /// <summary>Colours as "#RRGGBB" (Material Design palette).</summary>
    public static class Colors
    {
        public const string White = "#FFFFFF";
        public const string Black = "#000000";

        public static class Grey
        {
            public const string Lighten4 = "#F5F5F5";
            public const string Lighten2 = "#E0E0E0";
            public const string Lighten1 = "#BDBDBD";
            public const string Darken1 = "#757575";
            public const string Darken2 = "#616161";
            public const string Darken3 = "#424242";
        }

        public static class Blue
        {
            public const string Darken2 = "#1976D2";
        }
    }
}
