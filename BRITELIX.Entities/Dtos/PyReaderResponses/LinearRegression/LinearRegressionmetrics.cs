/*
 * Regression fit metrics with underscore-style names; ResponseLinearRegressionMetrics holds the
 * same four values under camel-case names.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;

public class LinearRegressionmetrics
{
    public double? RSS { get; set; }
    public double? R_Squared { get; set; }
    public double? Adjusted_R_Squared { get; set; }
    public double? LLD { get; set; }
}
