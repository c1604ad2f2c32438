/*
 * Describes a labelled, coloured sample group on one plate map, with predefined and indexing flags
 * and optional sample and curve indexes.
 */
namespace BRITELIX.Entities.Interfaces;

public interface ISampleGroup
{
    public Guid Id { get; set; }
    public string? Label { get; set; }
    public string? Prefix { get; set; }
    public string? Color { get; set; }
    public bool Is_Predefined { get; set; }
    public bool Can_Index { get; set; }
    public bool Is_Indexed { get; set; }
    public int? Sample_Index { get; set; }
    public int? Curve_index { get; set; }
    public Guid Plate_Map_Id { get; set; }
}
