
/*
 * Attributes for a Standard_Curve calculation. It holds operand X, fit method and weighting, plus
 * per-axis plot settings for auto-scaling, bounds, scaling type, titles and error bars.
 */
namespace BRITELIX.Entities.Dtos.Calculations;

public class StandardCurveDto : CalculationAttributes
{
    public PartialType<string> OperationX { get; set; }

    public PartialType<string> ValueX { get; set; }

    public PartialType<EnumTypes.FitMethod> FitMethod { get; set; }

    public PartialType<EnumTypes.Weighting> Weighting { get; set; }

    public PartialType<bool> AutoScaleX { get; set; }

    public PartialType<bool> AutoScaleY { get; set; }

    /// <summary>
    /// The bounds are nullable ints, so an axis may have none. Nothing here checks min against max
    /// or against the AutoScale flags.
    /// </summary>
    public PartialType<int?> MaxScaleX { get; set; }
    public PartialType<int?> MaxScaleY { get; set; }

    public PartialType<int?> MinScaleX { get; set; }
    public PartialType<int?> MinScaleY { get; set; }

    public PartialType<EnumTypes.Scaling> ScalingTypeX { get; set; }
    public PartialType<EnumTypes.Scaling> ScalingTypeY { get; set; }
    public PartialType<bool> ShowErrorBars { get; set; }

    public PartialType<string> TitleX { get; set; }
    public PartialType<string> TitleY { get; set; }

    public PartialType<EnumTypes.OpticalChannel?> ChannelX { get; set; }
}
