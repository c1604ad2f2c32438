
/*
 * Attributes for a Basic calculation with two operands, X and Y. Each has an operation, an optical
 * channel and a value, and an operator joins them.
 */
namespace BRITELIX.Entities.Dtos.Calculations;

public class BasicArithmeticDto : CalculationAttributes
{
    public PartialType<string> OperationX { get; set; }

    public PartialType<string> OperationY { get; set; }

    public PartialType<EnumTypes.OpticalChannel?> ChannelX { get; set; }

    public PartialType<EnumTypes.OpticalChannel?> ChannelY { get; set; }

    public PartialType<string> ValueX { get; set; }

    public PartialType<string> ValueY { get; set; }

    public PartialType<string> @operator { get; set; }
}
