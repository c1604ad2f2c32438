/*
 * Carries the raw JSON results of one iteration of a named operation, with optional operation and
 * screen ids; JsonIgnore keeps the Operation navigation object out of JSON.
 */
using BRITELIX.Entities.JSONSchemaAttributes;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos;

[AttributePreProcessor]
public class IterationDataDto
{
    public Guid Id { get; set; }
    public required string OperationName { get; set; }
    public int Iteration { get; set; }
    [TsIgnore]
    public required JsonDocument Results { get; set; }
    [TsOptional]
    public int? OperationId { get; set; } = null!;
    [TsOptional]
    public int? ScreenId { get; set; } = null!;
    [TsIgnore]
    [JsonIgnore]
    public Operation? Operation { get; set; }
}
