/*
 * Appends one export line to a list of strings. AddRow and AddItems join the values' text, with
 * null written as empty, using Constants.EXPORT_DELIMITER, and AddNull appends the
 * Constants.EXPORT_NEW_ROW entry. Each returns the same list, so calls can be nested.
 */
namespace BRITELIX.BusinessLogic.Export.Utilities
{
    public static class ListExtensions
    {
        public static List<string> AddNull(List<string> list)
        {
            list.Add(Constants.EXPORT_NEW_ROW);
            return list;
        }

        public static List<string> AddRow(List<string> list, object? value, params object?[]? values)
        {
            var row = new List<string> { value?.ToString() ?? string.Empty };
            row.AddRange(values?.Select(v => v?.ToString() ?? string.Empty) ?? Enumerable.Empty<string>());
            list.Add(string.Join(Constants.EXPORT_DELIMITER, row));
            return list;
        }

        public static List<string> AddItems(List<string> list, object?[]? values)
        {
            var row = values?.Select(v => v?.ToString() ?? string.Empty) ?? Enumerable.Empty<string>();
            list.Add(string.Join(Constants.EXPORT_DELIMITER, row));
            return list;
        }
    }
}
