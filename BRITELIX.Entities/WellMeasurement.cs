/*
 * Maps one measurement row for a well of a screen, keyed by operation, iteration and timestamp.
 * Result is kept as a raw JSON string, while Disc is a JSON column typed as
 * OperationResultDiscDto.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using BRITELIX.Entities.Dtos;

namespace BRITELIX.Entities;

public class WellMeasurement
{
    /// <summary>
    /// The database assigns Id on insert, so new objects can leave it at 0.
    /// </summary>
    [Column("id")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    [Column("screen_id")]
    public int ScreenId { get; set; }

    [Column("operation_id")]
    public int OperationId { get; set; }

    [Column("iteration")]
    public int Iteration { get; set; }

    [Column("timestamp")]
    public DateTime TimeStamp { get; set; }

    [Column("wellX")]
    public int WellX { get; set; }

    [Column("wellY")]
    public int WellY { get; set; }

    [Column("result", TypeName = "json")]
    public required string Result { get; set; }

    /// <summary>
    /// Scan positions are nullable, unlike the required well position.
    /// </summary>
    [Column("scanX")]
    public int? ScanX { get; set; }

    [Column("scanY")]
    public int? ScanY { get; set; }

    [Column("signal_ref")]
    public double? SignalRef { get; set; }

    /// <summary>
    /// Stored in the database but left out of JSON output, so clients never see the exclusion flag.
    /// </summary>
    [Column("is_excluded")]
    [JsonIgnore]
    public bool? IsExcluded { get; set; }

    [Column("updated_at", TypeName = "timestamp")]
    public DateTime? UpdatedAt { get; set; }

    [Column("disc", TypeName = "json")]
    public OperationResultDiscDto? Disc { get; set; }
}
