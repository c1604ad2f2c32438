/*
 * Orders sample or well labels by the final capital letter or dash before a trailing run of
 * digits, and then by that number. This puts A2 before A10, which plain string order would
 * reverse.
 */
using System.Text.RegularExpressions;

namespace BRITELIX.Entities.Comparators
{
    public class SampleOrWellComparator : IComparer<string>
    {
        public int Compare(string? a, string? b)
        {
            var (alphaPart1, numberPart1) = ParseAlphaNumeric(a);
            var (alphaPart2, numberPart2) = ParseAlphaNumeric(b);
    
            // First compare alphabetical parts
            var alphaComparison = string.Compare(alphaPart1, alphaPart2);
            if (alphaComparison != 0)
                return alphaComparison;
    
            // If alpha parts are equal, compare numeric parts
            return numberPart1 - numberPart2;
        }
    
        internal static (string alpha, int number) ParseAlphaNumeric(string? value)
        {
            if (string.IsNullOrEmpty(value))
                return (string.Empty, 0);
            
            // Only the end of the label counts, so "Plate1-B12" gives ("B", 12). A label without
            // such an ending gives an empty alpha part and 0, the same as null.
            var matches = Regex.Match(value, @"([A-Z]|-)(\d*)$");
            var alphaChar = matches.Groups[1].Value;
            var number = matches.Groups[2].Success && int.TryParse(matches.Groups[2].Value, out var num) ? num : 0;

            return (alphaChar, number);
        }
    }
}
