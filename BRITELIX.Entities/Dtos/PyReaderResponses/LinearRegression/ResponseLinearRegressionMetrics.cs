/*
 * Camel-case counterpart of LinearRegressionmetrics, holding the same four nullable values.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;

public class ResponseLinearRegressionMetrics
{
    public double? rss { get; set; }
    public double? rSquared { get; set; }
    public double? adjustedRSquared { get; set; }
    public double? lld { get; set; }
}
