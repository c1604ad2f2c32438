
/*
 * Attributes for a Blank calculation: one operand X with its operation, value and channel.
 */
namespace BRITELIX.Entities.Dtos.Calculations;

public class BlankCorrectionDto : CalculationAttributes
{
    public PartialType<string> OperationX { get; set; }

    public PartialType<string> valueX { get; set; }

    public PartialType<EnumTypes.OpticalChannel?> channelX { get; set; }
}
