/*
 * Plain data holders for protocol summaries, with no logic of their own. ProtocolListItemDto nests
 * measurement and plate type DTOs. ProtocolListItemMeasurementDto can hold child operations of its
 * own type, forming a tree. ProtocolsPlateMapsDto links a protocol id and version to a plate map
 * id.
 */
using BRITELIX.Entities.Dtos.MeasurementSequence;
using System.ComponentModel.DataAnnotations;

namespace BRITELIX.Entities.Dtos
{
  public class ProtocolListItemDto
  {
    public Guid? Guid { get; set; }
    public Guid? Version { get; set; }
    public required string Name { get; set; }
    public int ActiveMode { get; set; }
    public int PlateFormat { get; set; }
    /// <summary>
    /// A list of key/value pairs rather than a dictionary, so entry order is kept and the same key
    /// may appear more than once.
    /// </summary>
    public List<KeyValuePair<string, SampleGroupDto>> PlateMap { get; set; }
    public PlateTypeSummaryDto PlateType { get; set; }
    public List<ProtocolsMeasurementDto> MeasurementSequence { get; set; }
    public List<string> Optics { get; set; }
    public required string CreatedBy { get; set; }
    /// <summary>
    /// Kept as a string, so no date format is enforced by this type.
    /// </summary>
    public string CreatedAt { get; set; }
    public string? Errors { get; set; }
    public bool IsFactoryPreset { get; set; }

  }
  public class ProtocolListItemMeasurementDto
  {
    public int Id { get; set; }
    public required string Name { get; set; }
    public EnumTypes.OperationType Type { get; set; }
    /// <summary>
    /// Each child is the same DTO type, so operations can nest to any depth; null and an empty list
    /// are both possible.
    /// </summary>
    public List<ProtocolListItemMeasurementDto> operations { get; set; }
  }
  public class ProtocolsPlateMapsDto
  {
    public Guid ProtocolId { get; set; }
    public Guid ProtocolVersion { get; set; }
    public Guid PlateMapId { get; set; }
  }
}
