/*
 * Maps a versioned protocol, identified by its id and version Guids. It holds the plate format, an
 * optional plate type, soft-delete fields, and the current-version and factory-preset flags. It
 * owns its lists of operations, calculations and auto-exports. The plate type, plate map,
 * plate-map links and screens are kept out of mapping and JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities;

public class Protocol:AuditFields
{
    [Column("id")]
    public Guid Id { get; set; }

    [Column("version")]
    public Guid Version { get; set; }

    /// <summary>
    /// The column type limits the name to 50 characters.
    /// </summary>
    [Column("name", TypeName = "varchar(50)")]
    public required string Name { get; set; }

    [Column("description")]
    public string? Description { get; set; }

    [Column("plate_format")]
    public int PlateFormat { get; set; }

    [Column("deleted_at", TypeName = "timestamp")]
    public DateTime? DeletedAt { get; set; }

    [Column("deleted_by", TypeName = "varchar")]
    public string? DeletedBy { get; set; }

    [Column("plate_type")]
    public Guid? PlateTypeId { get; set; }

    /// <summary>
    /// IsCurrent starts true through its initializer, whereas the DefaultValue attributes in this
    /// class assign nothing on construction.
    /// </summary>
    [Column("is_current")]
    public bool IsCurrent { get; set; } = true;

    [Column("is_factory_preset")]
    [DefaultValue(false)]
    public bool IsFactoryPreset { get; set; }

    [NotMapped]
    [JsonIgnore]
    public PlateType? PlateType { get; set; }

    [NotMapped]
    [JsonIgnore]
    public PlateMap? PlateMap { get; set; }

    public List<Operation>? Operations { get; set; }

    public List<Calculation>? Calculations { get; set; }

    public List<AutoExport>? AutoExports { get; set; }

    [NotMapped]
    [JsonIgnore]
    public List<ProtocolsPlateMaps>? ProtocolsPlateMaps { get; set; }

    // join with screen to determine if atleast one is using protocol
    [ NotMapped]
    [JsonIgnore]
    public List<Screen>? Screens { get; set; }

}
