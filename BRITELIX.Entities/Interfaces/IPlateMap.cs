/*
 * Describes a named plate map that holds its format and layout as JSON, with audit fields and an
 * optional plate type link.
 */
using System.Text.Json;
using BRITELIX.Entities.DBMigrationContext;

namespace BRITELIX.Entities.Interfaces;

public interface IPlateMap
{
    public Guid Id { get; set; }
    public string Name { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// JsonDocument rents pooled memory and is IDisposable, so whoever owns these values should
    /// dispose them.
    /// </summary>
    public JsonDocument TargetFormat { get; set; }

    public JsonDocument Map { get; set; }

    public string CreatedBy { get; set; }

    public DateTime CreatedAt { get; set; }

    public string? LastModifiedBy { get; set; }

    public DateTime LastModifiedAt { get; set; }

    public Guid? PlateTypeid { get; set; }
}
