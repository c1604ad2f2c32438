/*
 * Describes a plate type: its well grid size, well shape and colour enums, spacing and volume, the
 * X/Y positions of four corner wells, and mostly optional height and diameter measures. It also
 * carries a factory-preset flag and audit fields.
 */
using System.Text.Json.Serialization;
using BRITELIX.Entities.DBMigrationContext;

namespace BRITELIX.Entities.Interfaces;

public interface IPlateType
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public bool IsFactoryPreset { get; set; }

    public int WellsX { get; set; }

    public int WellsY { get; set; }

    /// <summary>
    /// The three enum properties use JsonStringEnumMemberConverter, so their JSON form is text
    /// rather than System.Text.Json's default number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumMemberConverter))]
    public EnumTypes.WellShapeTop WellShapeTop { get; set; }

    [JsonConverter(typeof(JsonStringEnumMemberConverter))]
    public EnumTypes.WellShapeBottom WellShapeBottom { get; set; }

    public int WellSpacing { get; set; }

    public int WellVolume { get; set; }

    public int CornerWell1X { get; set; }

    public int CornerWell1Y { get; set; }

    public int CornerWell2X { get; set; }

    public int CornerWell2Y { get; set; }

    public int CornerWell3X { get; set; }

    public int CornerWell3Y { get; set; }

    public int CornerWell4X { get; set; }

    public int CornerWell4Y { get; set; }

    /// <summary>
    /// Height, WellDepth, FlangeHeight and WellDiameterBottom may be null, while WellDiameterTop is
    /// required.
    /// </summary>
    public int? Height { get; set; }

    public int? WellDepth { get; set; }

    public int? FlangeHeight { get; set; }

    public int WellDiameterTop { get; set; }

    public int? WellDiameterBottom { get; set; }

    public bool IsProtrusionVisible { get; set; }

    [JsonConverter(typeof(JsonStringEnumMemberConverter))]
    public EnumTypes.PlateColor PlateColor { get; set; }

    public string CreatedBy { get; set; }

    public DateTime CreatedAt { get; set; }

    public string? LastModifiedBy { get; set; }

    public DateTime LastModifiedAt { get; set; }
}
