namespace BRITELIX.Entities;

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BRITELIX.Entities.EnumTypes;

/// <summary>
/// Represents a mirror, which is a reflective surface used in optical systems.
/// </summary>
public class Mirror
{
    /// <summary>
    /// Guid Id, primary key
    /// </summary>
    [Column("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// barcode string
    /// </summary>
    [Column("barcode", TypeName = "varchar")]
    public string? Barcode { get; set; }

    /// <summary>
    /// name string
    /// </summary>
    [Column("name", TypeName = "varchar")]
    public required string Name { get; set; }

    /// <summary>
    /// description string
    /// </summary>
    [Column("description")]
    public string? Description { get; set; }

    /// <summary>
    /// is_dual bool
    /// </summary>
    [Column("is_dual")]
    public bool? Is_Dual { get; set; }

    /// <summary>
    /// is_bias bool
    /// </summary>
    [Column("is_bias")]
    public bool? Is_Bias { get; set; }

    /// <summary>
    /// slot int?
    /// </summary>
    [Column("slot")]
    public int? Slot { get; set; }

    /// <summary>
    /// is_bottom bool
    /// </summary>
    [Column("is_bottom")]
    public bool? Is_Bottom { get; set; }

    /// <summary>
    /// use with list of enums
    /// </summary>
    [Column("use_with", TypeName = "mirror_use_with_enum[]")]
    public MirrorUseWith[]? Usewith { get; set; }

    /// <summary>
    /// comments string
    /// </summary>
    [Column("comments")]
    public string? Comments { get; set; }

    /// <summary>
    /// cut on wavelength int
    /// </summary>
    [Column("cut_on_wavelength")]
    public int? Cut_On_Wavelength { get; set; }

    /// <summary>
    /// cut off wavelength int
    /// </summary>
    [Column("cut_off_wavelength")]
    public int? Cut_Off_Wavelength { get; set; }

    /// <summary>
    /// reflect lower wavelength int
    /// </summary>
    [Column("reflect_lower_wavelength")]
    public int Reflect_Lower_Wavelength { get; set; }

    /// <summary>
    /// reflect upper wavelength int
    /// </summary>
    [Column("reflect_upper_wavelength")]
    public int Reflect_Upper_Wavelength { get; set; }

    /// <summary>
    /// transmit lower wavelength int
    /// </summary>
    [Column("transmit_lower_wavelength")]
    public int Transmit_Lower_Wavelength { get; set; }

    /// <summary>
    /// transmit upper wavelength int
    /// </summary>
    [Column("transmit_upper_wavelength")]
    public int Transmit_Upper_Wavelength { get; set; }
}
