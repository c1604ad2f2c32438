/*
 * Defines plain data shapes for seeding factory preset plate types, plate maps, sample groups,
 * calculations, operations and auto exports, with property names kept in snake_case or camelCase
 * as they stand and no JsonPropertyName attributes. The types link by id values rather than object
 * references: a plate map carries plate_type_id, a sample group carries plate_map_id, and
 * SeedProtocolsPlateMaps pairs a protocol id and version with a plate map id. The two JsonIgnore
 * collections are never read from or written to JSON, so code that needs them must fill them after
 * loading.
 */
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.SeedingData.FactoryPresetProtocol;

public class SeedPlateType
{
    public string id { get; set; } = string.Empty;
    public string name { get; set; } = string.Empty;
    public int wellsX { get; set; }
    public int wellsY { get; set; }
    public double well_spacing { get; set; }
    public int well_volume { get; set; }
    /// <summary>
    /// The four corner well coordinates are nullable pairs, so a consumer must handle any of them
    /// being null rather than treating them as zero.
    /// </summary>
    public double? corner_well_1X { get; set; }
    public double? corner_well_1Y { get; set; }
    public double? corner_well_2X { get; set; }
    public double? corner_well_2Y { get; set; }
    public double? corner_well_3X { get; set; }
    public double? corner_well_3Y { get; set; }
    public double? corner_well_4X { get; set; }
    public double? corner_well_4Y { get; set; }
    public double? height { get; set; }
    public double? well_depth { get; set; }
    public double? flange_height { get; set; }
    public double? well_diameter_top { get; set; }
    public double? well_diameter_bottom { get; set; }
    public bool? is_protrusion_visible { get; set; }
    public string well_shape_top { get; set; } = string.Empty;
    public string well_shape_bottom { get; set; } = string.Empty;
    public string plate_color { get; set; } = string.Empty;
    public bool is_factory_preset { get; set; }
    public bool is_service_type { get; set; }
    /// <summary>
    /// The timestamps are non-nullable, so a missing key leaves default(DateTime) rather than null.
    /// </summary>
    public DateTime created_at { get; set; }
    public string created_by { get; set; } = string.Empty;
    public DateTime last_modified_at { get; set; }
    public string last_modified_by { get; set; } = string.Empty;
    public string? bottom_transparency { get; set; }
}

/// <summary>
/// A protocol is named by id and version together, so the same protocol id with another version is
/// a separate link to a plate map.
/// </summary>
public class SeedProtocolsPlateMaps
{
    public string protocol_id { get; set; } = string.Empty;
    public string protocol_version { get; set; } = string.Empty;
    public string plate_map_id { get; set; } = string.Empty;
}

public class SeedPlateMap
{
    public string id { get; set; } = string.Empty;
	public string? name { get; set; }
	public string? description { get; set; }
	/// <summary>
	/// The initializer keeps target_format non-null when the key is absent, giving row 0 and column
	/// 0.
	/// </summary>
	public SeedWellCoordinates target_format { get; set; } = new();
    /// <summary>
    /// Defaults to an empty array, so a map with no entries can be enumerated without a null check.
    /// </summary>
    public SeedPlateMapEntry[] map { get; set; } = Array.Empty<SeedPlateMapEntry>();
	public string? created_by { get; set; }
	public DateTime created_at { get; set; }
	public string? last_modified_by { get; set; }
	public DateTime last_modified_at { get; set; }
	public string plate_type_id { get; set; } = string.Empty;
	/// <summary>
	/// The serializer skips this list, so it stays null until other code assigns it.
	/// </summary>
	[JsonIgnore]
	public List<SeedSampleGroup>? DefinedSampleGroups { get; set; }
}

public class SeedWellCoordinates
{
    public int row { get; set; }
    public int column { get; set; }
}

public class SeedPlateMapEntry
{
	public string key { get; set; } = string.Empty;
	public SeedSampleGroupValue value { get; set; } = new();
}

/// <summary>
/// Holds the same group fields as SeedSampleGroup, but in camelCase and without audit or
/// plate_map_id fields, so copying between the two must map each name by hand.
/// </summary>
public class SeedSampleGroupValue
{
	public string id { get; set; } = string.Empty;
	public string type { get; set; } = string.Empty;
	public string color { get; set; } = string.Empty;
	public string label { get; set; } = string.Empty;
	public string prefix { get; set; } = string.Empty;
	public bool canIndex { get; set; }
	public bool isIndexed { get; set; }
	public int? sampleIndex { get; set; }
	public bool isPredefined { get; set; }
	public double? concentration { get; set; }
	public string? concentrationUnits { get; set; }
}

public class SeedCalculation
{
	public string id { get; set; } = string.Empty;
	public int ordinal { get; set; } 
    public string type { get; set; } = string.Empty;
    public string display_name { get; set; } = string.Empty;
    public string parameters { get; set; } = string.Empty;
    public string? protocol_id { get; set; }
	public string? protocol_version { get; set; }
	/// <summary>
	/// Typed as object, so System.Text.Json places a JsonElement here on deserializing; the default
	/// is a bare object with no members.
	/// </summary>
	public object attributes { get; set; } = new();
	public string? created_by { get; set; }
	public DateTime created_at { get; set; }
	public string? last_modified_by { get; set; }
	public DateTime last_modified_at { get; set; }
}

public class SeedOperation
{
	/// <summary>
	/// The id here is an int, unlike the string ids on the other types, and parent_id is nullable,
	/// which allows an operation with no parent.
	/// </summary>
	public int id { get; set; }
    public int ordinal { get; set; }
    public string type { get; set; } = string.Empty;
    public string name { get; set; } = string.Empty;
	public string? display_name { get; set; }
	public object? attributes { get; set; }
	public string? protocol_id { get; set; }
	public string? protocol_version { get; set; }
	public int? parent_id { get; set; }
	public string? created_by { get; set; }
	public DateTime created_at { get; set; }
	public string? last_modified_by { get; set; }
	public DateTime last_modified_at { get; set; }
	/// <summary>
	/// Skipped by the serializer, so only parent_id links operations in the data and this list
	/// stays null until code builds it.
	/// </summary>
	[JsonIgnore]
	public List<SeedOperation>? children { get; set; }
}

public class SeedAutoExport
{
	public string id {get;set;} = string.Empty;
	public string type { get; set; } = string.Empty;
    public string filename { get; set; } = string.Empty;
	/// <summary>
	/// Defaults to an empty array when the key is absent.
	/// </summary>
	public string[] filename_parameters { get; set; } = Array.Empty<string>();
	public string layout_type { get; set; } = string.Empty;
	public string format { get; set; } = string.Empty;
    public string? delimiter { get; set; }
    public string? created_by { get; set; }
	public DateTime created_at { get; set; }
	public string? last_modified_by { get; set; }
	public DateTime last_modified_at { get; set; }
	public string? protocol_id { get; set; }
	public string? protocol_version { get; set; }
}

/// <summary>
/// The snake_case counterpart of SeedSampleGroupValue, adding audit fields and a nullable
/// plate_map_id.
/// </summary>
public class SeedSampleGroup
{
	public string id { get; set; } = string.Empty;
	public string type { get; set; } = string.Empty;
	public string color { get; set; } = string.Empty;
	public string label { get; set; } = string.Empty;
	public string prefix { get; set; } = string.Empty;
	public bool can_index { get; set; }
	public bool is_indexed { get; set; }
	public int? sample_index { get; set; }
	public bool is_predefined { get; set; }
	public double? concentration { get; set; }
	public string? concentration_units { get; set; }
	public string? created_by { get; set; }
	public DateTime created_at { get; set; }
	public string? last_modified_by { get; set; }
	public DateTime last_modified_at { get; set; }
	public string? plate_map_id { get; set; }
}
