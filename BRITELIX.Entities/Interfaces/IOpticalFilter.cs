/*
 * Describes an optical filter: its central wavelength, bandwidth and transmittance as required
 * ints, polarization and origin enums, its allowed operation types, and creation and modification
 * audit fields.
 */
using BRITELIX.Entities.DBMigrationContext;

namespace BRITELIX.Entities.Interfaces;

public interface IOpticalFilter
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? Barcode { get; set; }
    public string? Description { get; set; }
    public int Central_Wavelength { get; set; }
    public int bandwidth { get; set; }
    public int transmittance { get; set; }
    public EnumTypes.PolarizationType PolarizationType { get; set; }
    public EnumTypes.OpticsOrigin OpticsOrigin { get; set; }
    public EnumTypes.OperationType[]? OperationType { get; set; }
    public DateTime Created_At { get; set; }
    public string? Created_By { get; set; }
    public DateTime Last_Modified_At { get; set; }
    public string? Last_Modified_By { get; set; }
}
