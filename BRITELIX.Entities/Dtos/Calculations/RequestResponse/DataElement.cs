/*
 * Per-well element with an identifier, coordinates, well position and X/Y series. The X and Y
 * lists are read and written through StringToGenericNullableListConverter.
 */
using BRITELIX.Entities.Converters;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos.Calculations.RequestResponse;

public class DataElement
{
    [JsonPropertyName("identifier")]
    public string Identifier { get; set; } = string.Empty;

    [JsonPropertyName("coordinates")]
    public string Coordinates { get; set; } = string.Empty;

    [JsonPropertyName("wellX")]
    public int WellX { get; set; }

    [JsonPropertyName("wellY")]
    public int WellY { get; set; }

    [JsonPropertyName("x")]
    [JsonConverter(typeof(StringToGenericNullableListConverter<double>))]
    public List<double?> X { get; set; } = new List<double?>();

    [JsonPropertyName("y")]
    [JsonConverter(typeof(StringToGenericNullableListConverter<double>))]
    public List<double?> Y { get; set; } = new List<double?>();

    /// <summary>
    /// JSON ignores both of these, so the ids and the exclusion flag never enter or leave through
    /// serialization. They default to an empty list and false.
    /// </summary>
    [JsonIgnore]
    public List<int> WellMeasurementIds { get; set; } = new List<int>();

    [JsonIgnore]
    public bool isExcluded { get; set; }
}
