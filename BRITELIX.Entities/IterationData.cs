/*
 * Maps one row of per-iteration results: an operation name and iteration number paired with an
 * OperationAttributes value stored in a json column, plus optional operation and screen ids.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using BRITELIX.Entities.Dtos.MeasurementSequence;

namespace BRITELIX.Entities;
 
public class IterationData
{
    [Column("id")]
    public Guid Id { get; set; }

    [Column("operation_name", TypeName = "varchar")]
    public required string OperationName { get; set; }

    [Column("iteration")]
    public int Iteration { get; set; }

    [Column("results",TypeName = "json")]

    public required OperationAttributes Results { get; set; }

    [Column("operation_id")]
    public int? OperationId { get; set; }

    [Column("screen_id")]
    public int? ScreenId { get; set; }

    /// <summary>
    /// NotMapped keeps this navigation and the Screen one below out of the mapped model, and
    /// JsonIgnore keeps them out of serialized output, so each holds a value only where code
    /// assigns it.
    /// </summary>
    [ForeignKey("Id")]
    [NotMapped]
    [JsonIgnore]
    public Operation? Operation { get; set; }

    [ForeignKey("Id")]
    [NotMapped]
    [JsonIgnore]
    public Screen? Screen { get; set; }
}
