/*
 * Carries a screen together with its protocol, user and measurement data. ScreenIdListDto carries
 * a plain list of screen ids.
 */
using BRITELIX.Entities.Converters;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos;

public class ScreenDto
{
  public int Id { get; set; }
  public string Name { get; set; }
  public string Comments { get; set; }
  /// <summary>
  /// Serialized through JsonEnumStringOrNumberConverter rather than the default enum handling; the
  /// property is nullable, so the state may be absent.
  /// </summary>
  [JsonConverter(typeof(JsonEnumStringOrNumberConverter<EnumTypes.ScreenState>))]
  public EnumTypes.ScreenState? ScreenState { get; set; }
  public string StartedAt { get; set; }
  /// <summary>
  /// Unlike the string timestamps around it, this is a typed nullable DateTime.
  /// </summary>
  public DateTime? StackerStartAt { get; set; }
  public List<string> StartTimes { get; set; }
  public string EndedAt { get; set; }
  public bool? CanContinue { get; set; }
  public string DeviceSerialNumber { get; set; }
  public int? LastStep { get; set; }
  public Guid? ProtocolId { get; set; }
  public ProtocolDto? Protocol { get; set; }
  public Guid? ProtocolVersion { get; set; }
  public string CreatedBy { get; set; }
  public string CreatedAt { get; set; }
  public string LastModifiedBy { get; set; }
  public string LastModifiedAt { get; set; }
  public UserDto? User { get; set; }
  /// <summary>
  /// The three lists start empty, so a newly built DTO never exposes null collections unless a
  /// caller assigns null.
  /// </summary>
  public List<WellMeasurementDto> Results { get; set; } = new List<WellMeasurementDto>();
  public List<IterationDataDto> CurrentIterationData { get; set; } = new List<IterationDataDto>();
  public List<WellMeasurementDto> WellMeasurements { get; set; } = new List<WellMeasurementDto>();
}

public class ScreenIdListDto
{
  public List<int> Ids { get; set; }
}
