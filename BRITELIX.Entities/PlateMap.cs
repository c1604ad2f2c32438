/*
 * Maps a named plate layout: the target well grid as json WellCoordinates and a jsonb list pairing
 * string keys with SampleGroup entries, with links to its plate type, sample groups and protocols.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace BRITELIX.Entities;

public class PlateMap:AuditFields
{
    [Column("id")]
    public Guid Id { get; set; }

    [Column("name", TypeName = "varchar")]
    public string? Name { get; set; }

    [Column("description", TypeName = "varchar")]
    public string? Description { get; set; }

    [Column("target_format", TypeName = "json")]

    public required WellCoordinates TargetFormat { get; set; } // x and y

    [Column("map", TypeName = "jsonb")]
    public required List<KeyValuePair<string, SampleGroup>> Map { get; set; }

    [Column("plate_type_id")]
    public Guid? PlateTypeId { get; set; }

    /// <summary>
    /// The required modifier forces every object initializer to set this, even though NotMapped
    /// keeps it out of the table mapping.
    /// </summary>
    [NotMapped]
    public required PlateType PlateType { get; set; }

    public List<SampleGroup>? DefinedSampleGroups { get; set; }
    public List<ProtocolsPlateMaps>? ProtocolsPlateMaps { get; set; }

}
