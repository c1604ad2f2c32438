/*
 * Calculation record sent and received as JSON. Every field is wrapped in PartialType, including
 * the ordinal, the display name and the audit fields.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos.Calculations;

public class CalculationDto
{
    public PartialType<Guid> Id { get; set; }
    public PartialType<Entities.EnumTypes.CalculationType> Type { get; set; }
    public PartialType<int> Ordinal { get; set; }
    public PartialType<string> DisplayName { get; set; }

    public PartialType<string> parameters { get; set; }
    /// <summary>
    /// System.Text.Json skips Attributes, so only the parameters string travels in JSON and code
    /// must fill Attributes itself.
    /// </summary>
    [JsonIgnore]
    public PartialType<CalculationAttributes> Attributes { get; set; }

    public PartialType<string> CreatedBy { get; set; }
    public PartialType<DateTime> CreatedAt { get; set; }
    public PartialType<string> LastModifiedBy { get; set; }
    public PartialType<DateTime> LastModifiedAt { get; set; }
    public PartialType<Guid?> ProtocolId { get; set; }
    public PartialType<Guid?> ProtocolVersion { get; set; }
}
