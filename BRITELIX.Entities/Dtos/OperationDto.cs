/*
 * Models an operation of a measurement sequence as a tree node with type, names, ordinal, audit
 * fields, protocol links, Children and Parent, each field wrapped in PartialType.
 */
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.JSONSchemaAttributes;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos;

public class OperationDto
{
    public PartialType<int> Id { get; set; }

    public PartialType<EnumTypes.OperationType> Type { get; set; }

    public PartialType<string?> Name { get; set; }

    public PartialType<string?> DisplayName { get; set; }

    public PartialType<int> Ordinal { get; set; }

    /// <summary>
    /// GetFlattenedMeasurements replaces a kinetic operation with this list, one level deep.
    /// </summary>
    public PartialType<List<OperationDto>?> Children { get; set; }

    public PartialType<DateTime> CreatedAt { get; set; }

    public PartialType<string?> CreatedBy { get; set; }

    public PartialType<DateTime> LastModifiedAt { get; set; }

    public PartialType<string?> LastModifiedBy { get; set; }

    public PartialType<Guid?> ProtocolId { get; set; }

    public PartialType<Guid?> ProtocolVersion { get; set; }

    public PartialType<int?> ParentId { get; set; }

    /// <summary>
    /// JsonIgnore keeps this out of JSON; HelperFunctions switches on its runtime subtype, such as
    /// AbsorbanceMonochromatorDto, LuminescenceDto or KineticDto, to choose corrections and
    /// flattening.
    /// </summary>
    [JsonIgnore]
    public PartialType<OperationAttributes?> Attributes { get; set; }

    public PartialType<OperationDto?> Parent { get; set; }
}
