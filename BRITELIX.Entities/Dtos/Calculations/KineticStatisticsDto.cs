
/*
 * Attributes for a Kinetic_Statistics calculation: operand X, its channel, and a list of Statistic
 * operators.
 */
namespace BRITELIX.Entities.Dtos.Calculations;

public class KineticStatisticsDto : CalculationAttributes
{
    public PartialType<string> OperationX { get; set; }

    public PartialType<EnumTypes.OpticalChannel?> channelX { get; set; }

    public PartialType<List<EnumTypes.Statistic>> operators { get; set; }

}
