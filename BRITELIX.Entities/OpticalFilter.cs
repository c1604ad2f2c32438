using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities;

/// <summary>
/// Represents an optical filter used in optical systems.
/// </summary>
public class OpticalFilter
{
    /// <summary>
    /// Guid Id, primary key
    /// </summary>
    [Column("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// Name of the filter
    /// </summary>
    [Column("name", TypeName = "varchar")]
    public required string Name { get; set; }

    /// <summary>
    /// Barcode of the filter
    /// </summary>
    [Column("barcode", TypeName = "varchar")]
    public required string Barcode { get; set; }

    /// <summary>
    /// Description of the filter
    /// </summary>
    [Column("description", TypeName = "varchar")]
    public string? Description { get; set; }

    /// <summary>
    /// Central wavelength of the filter
    /// </summary>
    [Column("central_wavelength")]
    public int Central_Wavelength { get; set; }

    /// <summary>
    /// Bandwidth of the filter
    /// </summary>
    [Column("bandwidth")]
    public int? Bandwidth { get; set; }

    /// <summary>
    /// Transmittance of the filter
    /// </summary>
    [Column("transmittance")]
    public int? Transmittance { get; set; }

    /// <summary>
    /// Type of the filter measurements
    /// </summary>
    [Column("polarization", TypeName = "optical_filter_polarization_enum")]
    public PolarizationType? PolarizationType { get; set; }

    /// <summary>
    /// Origin of the filter measurements
    /// </summary>
    [Column("origin", TypeName = "optical_filter_origin_enum")]
    [DefaultValue(OpticsOrigin.FACTORY_PRESET)]
    public required OpticsOrigin OpticsOrigin { get; set; }

    /// <summary>
    /// Supported measurements by the filter
    /// </summary>
    [Column("supported_measurements", TypeName = "optical_filter_supported_measurements_enum[]")]
    public required OpticalFilterSupportedMeasurements[] SupportedMeasurements { get; set; }

    /// <summary>
    /// Time of creation of the entity
    /// </summary>
    [Column("created_at", TypeName = "timestamp")]
    public DateTime Created_At { get; set; }

    /// <summary>
    /// User that created the entity
    /// </summary>
    [Column("created_by", TypeName = "varchar")]
    public required string Created_By { get; set; }

    /// <summary>
    /// Time of last modification of the entity
    /// </summary>
    [Column("last_modified_at", TypeName = "timestamp")]
    public DateTime Last_Modified_At { get; set; }

    /// <summary>
    /// User that modify the entity
    /// </summary>
    [Column("last_modified_by", TypeName = "varchar")]
    public required string Last_Modified_By { get; set; }
}
