/*
 * Regression result in a second shape: the same method and function as LinearRegressionResult,
 * camel-case metrics, curve points, and input and standard tables as identifier-grouped DataPoint
 * rows instead of parallel lists.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;

public class ResponseLinearRegressionResult
{
    public string? method { get; set; }
    public LinearRegressionFunction? function { get; set; }
    public ResponseLinearRegressionMetrics? metrics { get; set; }
    public List<StandardCurveDataPoints> curveDataPoints { get; set; } = [];
    public List<StandardCurveDataElement>? inputDataTable { get; set; }
    public List<StandardCurveDataElement>? standardDataTable { get; set; }
}
