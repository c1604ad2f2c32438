/*
 * Request body listing well measurement ids, read from the JSON key updatedWells.
 */
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos.Calculations;

public class ToggleOutlierRequestDto
{
    [JsonPropertyName("updatedWells")]
    public List<int> WellMeasurementIds { get; set; } = new List<int>();

}
