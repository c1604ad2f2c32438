/*
 * One row of a standard curve data table: raw x and y values, predicted and corrected values, cv,
 * an exclusion flag, identifier, coordinates and the related well IDs.
 */
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos.PyReaderResponses;

public class DataPoint
{ 
    public bool isExcluded { get; set; }
    public double? xValue { get; set; }
    public double? yValue { get; set; }
    public double? xPredicted { get; set; }
    public double? xDifference { get; set; }
    public double? yCorrected { get; set; }
    public double? yCorrectedMean { get; set; }
    public double? cv { get; set; }
    public double? curveY { get; set; }
    public string identifier { get; set; } = string.Empty;
    /// <summary>
    /// Serialized under the JSON name "updatedWells", so the payload key differs from this property
    /// name.
    /// </summary>
    [JsonPropertyName("updatedWells")]
    public List<int> wellMeasurementIds { get; set; } = [];
    public string coordinates { get; set; } = string.Empty;
}
