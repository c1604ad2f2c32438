/*
 * Appends delimited text lines to a string list, formatting each value with
 * HelperFunctions.FormatValue and joining with the symbol of the static Delimiter field, which
 * every call shares; each method returns the same list so calls chain.
 */
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.HelperClasses;

namespace BRITELIX.BusinessLogic.Export.Utilities;

internal static class ListExtensions
{
    public static Delimiter Delimiter;

    public static List<string> AddItems(this List<string> list, params object?[] items)
    {
        list.Add(string.Join(Delimiter.GetSymbol(), items.Select(HelperFunctions.FormatValue)));
        return list;
    }

    public static List<string> AddRow(this List<string> list, string label, params object?[] items)
    {
        // Skips the row when every value is null; with no values at all, the label alone is
        // written.
        if (items.Length > 0 && items.All(item => item == null)) return list;
        var formattedItems = items.Select(HelperFunctions.FormatValue).Where(item => !string.IsNullOrEmpty(item)).ToList();
        list.Add(formattedItems.Count > 0 ? string.Join(Delimiter.GetSymbol(), [label, ..formattedItems]) : label);
        return list;
    }

    // ReSharper disable once UnusedMethodReturnValue.Global
    public static List<string> AddNull(this List<string> list)
    {
        list.Add(null!);
        return list;
    }
}
