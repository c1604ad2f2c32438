/*
 * Maps one sample group within a plate map: its type, label, prefix and color, its predefined and
 * indexing flags with an optional index, and an optional concentration with units. It belongs to a
 * plate map through PlateMapId, while the PlateMap navigation is kept out of mapping and JSON.
 */
using BRITELIX.Entities.EnumTypes;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities;

public class SampleGroup
{
    [Column("id")]
    public Guid Id { get; set; }

    [Column("type", TypeName = "sample_group_type_enum")]
    [DefaultValue(SampleType.Undefined)]
    public SampleType Type { get; set; }

    [Column("label", TypeName = "varchar")]
    public required string Label { get; set; }

    [Column("prefix", TypeName = "varchar")]
    public required string Prefix { get; set; }

    [Column("color", TypeName = "varchar")]
    public required string Color { get; set; }

    [Column("is_predefined")]
    public bool IsPredefined { get; set; }

    [Column("can_index")]
    public bool CanIndex { get; set; }

    [Column("is_indexed")]
    public bool IsIndexed { get; set; }

    /// <summary>
    /// Nullable and set independently of CanIndex and IsIndexed, since nothing in this class ties
    /// the three together.
    /// </summary>
    [Column("sample_index")]
    public int? SampleIndex { get; set; }

    [Column("plate_map_id")]
    public Guid? PlateMapId { get; set; }

    [Column("concentration")]
    public double? Concentration { get; set; }

    [Column("concentration_units", TypeName = "sample_group_concentration_units_enum")]
    public ConcentrationUnit? ConcentrationUnits { get; set; }

    [ForeignKey("Id")]
    [NotMapped]
    [JsonIgnore]
    public PlateMap? PlateMap { get; set; }
}
