/*
 * Describes one operation: the kind of data source, numeric and calculation ids, and a name that
 * every initializer must set.
 */
using System.Text.Json.Serialization;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Calculations;

public class OperationMetadata
{
    public CalculationDataSource Type { get; set; }
    public int OperationId { get; set; }
    public string CalculationId { get; set; }
    public required string Name { get; set; }

}
