/*
 * Holds one standard-table entry for export, with every value except the exclusion flag kept as
 * text.
 */
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.BusinessLogic.Export.Utilities;

internal record StandardTableParameters(
    string Identifier,
    bool IsExcluded,
    string Coordinates,
    string XValue,
    string YValue,
    string XPredicted,
    string XDifference);
