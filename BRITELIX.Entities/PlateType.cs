/*
 * Maps the physical description of a plate type: well grid counts, well shape, spacing, volume and
 * dimensions, optional coordinates for four corner wells, plate color and bottom transparency,
 * plus factory-preset and service-type flags. Each enum-valued property is stored in a named
 * database enum type. The Protocols list is kept out of both the mapping and JSON output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities;

public class PlateType: AuditFields
{
    /// <summary>
    /// The key property is named Guid but maps to the id column, unlike the Id properties of the
    /// other entities here, so lookups by key must use this name.
    /// </summary>
    [Column("id")]
    public Guid Guid { get; set; }

    [Column("name", TypeName = "varchar")]
    public required string Name { get; set; }

    /// <summary>
    /// The DefaultValue attributes here and below are descriptive metadata only. A new instance
    /// still starts at the type's default, which is false for this flag, unless it is assigned.
    /// </summary>
    [Column("is_factory_preset")]
    [DefaultValue(true)]
    public bool IsFactoryPreset { get; set; }

    [Column("is_service_type")]
    [DefaultValue(false)]
    public bool IsServiceType { get; set; }

    [Column("wellsX")]
    public int WellsX { get; set; }

    [Column("wellsY")]
    public int WellsY { get; set; }

    [Column("well_shape_top", TypeName = "plate_type_well_shape_top_enum")]
    [DefaultValue(EnumTypes.WellShapeTop.ROUND)]
    public EnumTypes.WellShapeTop WellShapeTop { get; set; }

    [Column("well_shape_bottom", TypeName = "plate_type_well_shape_bottom_enum")]
    [DefaultValue(EnumTypes.WellShapeBottom.U_BOTTOM)]
    public EnumTypes.WellShapeBottom WellShapeBottom { get; set; }

    [Column("well_spacing")]
    public double WellSpacing { get; set; }

    [Column("well_volume")]
    public int WellVolume { get; set; }

    /// <summary>
    /// Each of the four corner wells carries a separate nullable X and Y, so code reading them must
    /// handle either coordinate being null on its own.
    /// </summary>
    [Column("corner_well_1X")]
    public double? CornerWell1X { get; set; }

    [Column("corner_well_1Y")]
    public double? CornerWell1Y { get; set; }

    [Column("corner_well_2X")]
    public double? CornerWell2X { get; set; }

    [Column("corner_well_2Y")]
    public double? CornerWell2Y { get; set; }

    [Column("corner_well_3X")]
    public double? CornerWell3X { get; set; }

    [Column("corner_well_3Y")]
    public double? CornerWell3Y { get; set; }

    [Column("corner_well_4X")]
    public double? CornerWell4X { get; set; }

    [Column("corner_well_4Y")]
    public double? CornerWell4Y { get; set; }

    [Column("height")]
    public double? Height { get; set; }

    [Column("well_depth")]
    public double? WellDepth { get; set; }

    [Column("flange_height")]
    public double? FlangeHeight { get; set; }

    [Column("well_diameter_top")]
    public double? WellDiameterTop { get; set; }

    [Column("well_diameter_bottom")]
    public double? WellDiameterBottom { get; set; }

    [Column("is_protrusion_visible")]
    public bool? IsProtrusionVisible { get; set; }

    [Column("plate_color", TypeName = "plate_type_plate_color_enum")]
    public EnumTypes.PlateColor? PlateColor { get; set; }

    [Column("bottom_transparency", TypeName = "plate_type_bottom_transparency_enum")]
    [DefaultValue(EnumTypes.PlateBottomTransparency.OPAQUE)]
    public EnumTypes.PlateBottomTransparency BottomTransparency { get; set; }

    [NotMapped]
    [JsonIgnore]
    public List<Protocol>? Protocols { get; set; }
}
