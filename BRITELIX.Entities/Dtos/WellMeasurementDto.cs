/*
 * Holds one per-well measurement result. WellResultsSemaphore carries the same data under short
 * JSON property names, such as "x" for WellX and "r" for Result, which keeps serialized payloads
 * small. Its scan coordinates are named WellScanX and WellScanY rather than ScanX and ScanY, so
 * values must be mapped field by field between the two types.
 */
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos;

public class WellMeasurementDto
{
  public int Id { get; set; }
  public int ScreenId { get; set; }
  public DateTime TimeStamp { get; set; }
  public int OperationId { get; set; }
  public int Iteration { get; set; }
  public int WellX { get; set; }
  public int WellY { get; set; }
  public int ScanX { get; set; }
  public int ScanY { get; set; }
  public double Result { get; set; }
  public double? SignalRef { get; set; }
  /// <summary>
  /// Nullable and lower-case, so its JSON name and its null state both depend on the serializer
  /// settings in use.
  /// </summary>
  public bool? isExcluded { get; set; }
  public OperationResultDiscDto? Disc { get; set; }
}

public class WellResultsSemaphore
{
  /// <summary>
  /// Has no JsonPropertyName, so it keeps its default serialized name, unlike every other property
  /// in this class.
  /// </summary>
  public int Id { get; set; }
  [JsonPropertyName("scrId")]
  public int ScreenId { get; set; }
  [JsonPropertyName("t")]
  public DateTime TimeStamp { get; set; }
  [JsonPropertyName("opId")]
  public int OperationId { get; set; }
  [JsonPropertyName("i")]
  public int Iteration { get; set; }
  [JsonPropertyName("x")]
  public int WellX { get; set; }
  [JsonPropertyName("y")]
  public int WellY { get; set; }
  [JsonPropertyName("xr")]
  public int WellScanX { get; set; }
  [JsonPropertyName("yr")]
  public int WellScanY { get; set; }
  [JsonPropertyName("r")]
  public double Result { get; set; }
  [JsonPropertyName("ref")]
  public double? SignalRef { get; set; }
  [JsonPropertyName("disc")]
  public OperationResultDiscDto? Disc { get; set; }
}
