using BRITELIX.Entities.JSONSchemaAttributes;

namespace BRITELIX.Entities.Dtos;

/// <summary>
/// Page and PerPage are non-nullable ints, so an omitted value binds as 0.
/// </summary>
public class FetchListQuery
{
    [TsOptional]
    public int Page { get; set; }

    [TsOptional]
    public int PerPage { get; set; }

    [TsOptional]
    public string? Sort { get; set; }

    /// <summary>
    /// Filter is of format Dictionary<{columnName}, Dictionary<comparison operator, value>>
    /// </summary>
    [TsOptional]
    public Dictionary<string, Dictionary<EnumTypes.Op, string>>? Filter { get; set; }
}
