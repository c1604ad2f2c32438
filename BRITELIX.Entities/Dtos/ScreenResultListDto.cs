using BRITELIX.Entities.Converters;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos
{
  /// <summary>
  /// Summarises one screen for result listings, with its protocol name, user, state, start time,
  /// export flag and measurement tree.
  /// </summary>
  public class ScreenResultListDto
  {
    public int Id { get; set; }
    public string ProtocolName { get; set; }
    public string Comments { get; set; }
    public string Username { get; set; }
    /// <summary>
    /// Unlike ScreenDto.ScreenState, this status is not nullable, so it always has some enum value,
    /// zero by default.
    /// </summary>
    [JsonConverter(typeof(JsonEnumStringOrNumberConverter<EnumTypes.ScreenState>))]
    public EnumTypes.ScreenState Status { get; set; }
    public string StartedAt { get; set; }
    public bool HasExports { get; set; }
    public List<ProtocolListItemMeasurementDto> MeasurementSequence { get; set; }
  }
}
