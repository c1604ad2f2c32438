/*
 * Carries new ordinal values for elements of one sequence; ElementId is an object, so ids of any
 * type fit.
 */
namespace BRITELIX.Entities.Dtos;

public class OrdinalUpdateDto
{
    public EnumTypes.Sequence Sequence { get; set; }
    public List<OrdinalElementUpdateDto> Values { get; set; } = [];
}

public class OrdinalElementUpdateDto
{
    public object ElementId { get; set; }
    public int Value { get; set; }
}
