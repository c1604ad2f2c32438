/*
 * Defines the compact JSON form of one well result: short names such as scrId, t, opId, i, x, y,
 * xr, yr, r and ref carry the screen, time, operation, iteration, well and scan positions, the
 * value and an optional reference signal, and a nested disc record holds w, c and exw.
 */
using BRITELIX.Entities.JSONSchemaAttributes;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos;

/// <summary>
/// NotMapped keeps Entity Framework from mapping this class into its model.
/// </summary>
[NotMapped, AttributePreProcessor]
public class OperationResultDiscDto
{
    [JsonPropertyName("w")]
    public double? W { get; set; }

    [JsonPropertyName("c")]
    public int? Channel { get; set; }

    [JsonPropertyName("exw")]
    public double? exw { get; set; }
}


public class OperationResultDto
{
    public int Id { get; set; }

    [JsonPropertyName("scrId")]
    public int ScreenId { get; set; }

    [JsonPropertyName("t")]
    public DateTime TimeStamp { get; set; } = default;

    [JsonPropertyName("opId")]
    public int OperationId { get; set; }

    [JsonPropertyName("i")]
    public int Iteration { get; set; }

    [JsonPropertyName("x")]
    public int WellX { get; set; }

    [JsonPropertyName("y")]
    public int WellY { get; set; }

    [JsonPropertyName("xr")]
    public int ScanX { get; set; }

    [JsonPropertyName("yr")]
    public int ScanY { get; set; }

    [JsonPropertyName("r")]
    public double Result { get; set; }

    [JsonPropertyName("ref")]
    public double? SignalRef { get; set; }

    [JsonPropertyName("disc")]
    public OperationResultDiscDto Disc { get; set; }
}
