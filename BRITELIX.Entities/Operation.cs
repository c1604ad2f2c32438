using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities;

public class Operation:AuditFields
{
    /// <summary>
    /// operation primary key
    /// </summary>
    [Column("id")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    /// <summary>
    /// Operation Type
    /// </summary>
    [Column("type", TypeName = "operation_type_enum")]
    public OperationType Type { get; set; }

    /// <summary>
    /// Display naming order in sheet/screen
    /// </summary>
    [Column("ordinal")]
    public int Ordinal { get; set; }

    /// <summary>
    /// Measurment name
    /// </summary>
    [Column("name", TypeName = "varchar")]
    public required string Name { get; set; }

    /// <summary>
    /// Display name of the Instrument to display in a screen and export
    /// </summary>
    [Column("display_name")]
    public string? DisplayName { get; set; }

    /// <summary>
    /// Measurement properties depending on Type of the Measurement
    /// </summary>
    [Column("attributes", TypeName = "json")]
    public dynamic? Attributes { get; set; }

    [Column("protocol_id")]
    public Guid? ProtocolId { get; set; }

    [Column("protocol_version")]
    public Guid? ProtocolVersion { get; set; }

    /// <summary>
    /// will be null if the operation is not a sequence
    /// </summary>
    [Column("parent_id")]
    public int? ParentId { get; set; }

    [NotMapped]
    [JsonIgnore]
    public Protocol? Protocol { get; set; }

    [NotMapped]
    [JsonIgnore]
    public Operation? Parent { get; set; }

    public List<Operation>? Children { get; set; }
    [JsonIgnore]
    public List<IterationData> IterationDatas { get; set; }

}
