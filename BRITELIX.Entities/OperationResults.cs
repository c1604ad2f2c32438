/*
 * Maps the measured results of one named operation within a screen, held as OperationAttributes in
 * a json column, with the Screen navigation kept out of mapping and JSON.
 */
using BRITELIX.Entities.Dtos.MeasurementSequence;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities;

public class OperationResults
{
    [Column("screen_id")]
    public int ScreenId { get; set; }

    [Column("operation_name", TypeName = "varchar")]
    public required string OperationName { get; set; }

    [Column("measurements", TypeName = "json")]

    public required OperationAttributes Measurements { get; set; }

    [NotMapped]
    [JsonIgnore]
    public Screen? Screen { get; set; }
}
