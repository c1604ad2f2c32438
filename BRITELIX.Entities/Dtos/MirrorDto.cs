/*
 * Describes a mirror: its identity, its dual, bias and bottom flags, its slot, the MirrorUseWith
 * values it works with, and its wavelength limits.
 */
using BRITELIX.Entities.JSONSchemaAttributes;
using System.ComponentModel.DataAnnotations.Schema;

namespace BRITELIX.Entities.Dtos;

[AttributePreProcessor]
public class MirrorDto
{
    [TsOptional]
    public Guid Id { get; set; }
    public string? Barcode { get; set; }
    public required string Name { get; set; }
    public string? Description { get; set; }
    public bool? Is_Dual { get; set; }
    public bool? Is_Bias { get; set; }
    public int? Slot { get; set; }
    public bool? Is_Bottom { get; set; }
    public EnumTypes.MirrorUseWith[] Usewith { get; set; }
    public string? Comments { get; set; }
    public int? Cut_On_Wavelength { get; set; }
    public int? Cut_Off_Wavelength { get; set; }
    /// <summary>
    /// The reflect and transmit limits are plain ints, so unset ones read 0, while the cut-on and
    /// cut-off limits stay null.
    /// </summary>
    public int Reflect_Lower_Wavelength { get; set; }
    public int Reflect_Upper_Wavelength { get; set; }
    public int Transmit_Lower_Wavelength { get; set; }
    public int Transmit_Upper_Wavelength { get; set; }
}
