/*
 * Orders sample group codes first by the priority of their first character (S, C, U, B, dash,
 * space) and then by the integer that follows it. Unlike ordinal string order, this puts C3 before
 * C12.
 */
namespace BRITELIX.Entities.Comparators
{
    public class SampleGroupComparator : IComparer<string>
    {
        private static readonly Dictionary<char, int> PrefixOrderMap = new()
        {
            { 'S', 0 },
            { 'C', 1 },
            { 'U', 2 },
            { 'B', 3 },
            { '-', 4 },
            { ' ', 5 }
        };
        
        public int Compare(string? group1, string? group2)
        {
            var (group1Priority, group1Number) = ParseGroup(group1);
            var (group2Priority, group2Number) = ParseGroup(group2);
    
            // First compare by prefix priority
            var prefixComparison = group1Priority.CompareTo(group2Priority);
            if (prefixComparison != 0)
                return prefixComparison;
    
            // If same prefix, compare by number
            return group1Number.CompareTo(group2Number);
        }
    
        /// <summary>
        /// Null, empty and unknown first characters all get int.MaxValue priority, so they sort
        /// after every known prefix. For example, "C12" gives (1, 12) and "S4" gives (0, 4), so S4
        /// sorts first.
        /// </summary>
        internal static (int priority, int number) ParseGroup(string? value)
        {
            if (string.IsNullOrEmpty(value))
                return (int.MaxValue, 0);
    
            var firstChar = value[0];
            var priority = PrefixOrderMap.GetValueOrDefault(firstChar, int.MaxValue);
    
            // Extract number part after prefix
            var numberPart = value.Length > 1 ? value[1..] : "";
            // A bare prefix such as "S" or a non-numeric suffix yields number 0, so it sorts
            // before S1.
            var number = int.TryParse(numberPart, out var num) ? num : 0;
    
            return (priority, number);
        }
    }
}
