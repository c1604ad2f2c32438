/*
 * Describes one sample group, with every field wrapped in PartialType<T>, so each value carries
 * its own presence state. ProtocolValidator reads Type.Value from these groups to decide whether a
 * plate map defines any non-zero sample type.
 */
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos
{
  public class SampleGroupDto
  {
    public PartialType<Guid> Id { get; set; }
    public PartialType<EnumTypes.SampleType> Type { get; set; }
    public PartialType<string> Label { get; set; }
    public PartialType<string> Prefix { get; set; }
    public PartialType<string> Color { get; set; }
    public PartialType<bool> IsPredefined { get; set; }
    public PartialType<bool> CanIndex { get; set; }
    public PartialType<bool> IsIndexed { get; set; }
    public PartialType<int?> SampleIndex { get; set; }
    public PartialType<double?> Concentration { get; set; }
    public PartialType<EnumTypes.ConcentrationUnit?> ConcentrationUnits { get; set; }
  }
}
