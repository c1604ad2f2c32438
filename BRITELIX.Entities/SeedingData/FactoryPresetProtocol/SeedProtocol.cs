/*
 * A seed-file record for one protocol, shaped for JSON with snake_case property names. The scalar
 * fields are read and written by System.Text.Json. The related objects are marked JsonIgnore, so
 * in the JSON the plate type appears only as the plate_type string. In SeedingHashExtensions, only
 * some of these fields feed the content hash: name, description, is_current, plate_format,
 * plate_type and is_factory_preset.
 */
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.SeedingData.FactoryPresetProtocol;

public class SeedProtocol
{
    public string id { get; set; } = string.Empty;
    public string version { get; set; } = string.Empty;
    public string name { get; set; } = string.Empty;
    public string? description { get; set; }
    public bool is_current { get; set; }
    public int plate_format { get; set; }
    public DateTime created_at { get; set; }
    public string created_by { get; set; } = string.Empty;
    public DateTime last_modified_at { get; set; }
    public string last_modified_by { get; set; } = string.Empty;
    public DateTime? deleted_at { get; set; }
    public string? deleted_by { get; set; }

    /// <summary>
    /// JsonIgnore keeps this object out of both serialization and deserialization, so plate_type is
    /// the only plate-type value that round-trips through JSON.
    /// </summary>
    [JsonIgnore]
    public SeedPlateType PlateType { get; set; } = null!;
    public string plate_type { get; set; } = string.Empty;

    public bool is_factory_preset { get; set; }

    [JsonIgnore]
    public List<SeedProtocolsPlateMaps>? ProtocolsPlateMaps { get; set; } 

    [JsonIgnore]
    public SeedPlateMap PlateMap { get; set; } = null!;

    /// <summary>
    /// The null! initializers only silence nullable warnings; these lists stay null at runtime
    /// until something assigns them.
    /// </summary>
    [JsonIgnore]
    public List<SeedCalculation> Calculations { get; set; } = null!;

    [JsonIgnore]
    public List<SeedOperation> Operations { get; set; } = null!;

    [JsonIgnore]
    public List<SeedAutoExport> AutoExports { get; set; } = null!;
}
