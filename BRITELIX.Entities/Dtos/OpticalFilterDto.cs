/*
 * Describes an optical filter: required name and barcode, central wavelength, bandwidth and
 * transmittance as ints, polarization and origin, the operation types it supports, and audit
 * fields marked TsOptional(true).
 */
using BRITELIX.Entities.JSONSchemaAttributes;
using System.ComponentModel.DataAnnotations.Schema;

namespace BRITELIX.Entities.Dtos;

[AttributePreProcessor]
public class OpticalFilterDto
{
    [TsOptional]
    public Guid Id { get; set; }
    public required string Name { get; set; }
    public required string Barcode { get; set; }
    public string? Description { get; set; }
    public int Central_Wavelength { get; set; }
    public int bandwidth { get; set; }
    public int transmittance { get; set; }
    public EnumTypes.PolarizationType PolarizationType { get; set; }
    public EnumTypes.OpticsOrigin OpticsOrigin { get; set; }
    /// <summary>
    /// Holds OperationType values, not MeasurementType values.
    /// </summary>
    public EnumTypes.OperationType[] supportedMeasurements { get; set; }

    [TsOptional(true)]
    public DateTime Created_At { get; set; }

    [TsOptional(true)]
    public string? Created_By { get; set; }

    [TsOptional(true)]
    public DateTime? Last_Modified_At { get; set; }

    [TsOptional(true)]
    public string? Last_Modified_By { get; set; }

}
