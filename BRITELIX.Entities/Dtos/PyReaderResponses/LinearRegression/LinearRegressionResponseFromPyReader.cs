/*
 * Top-level regression reply with an id, a nullable result and an Error.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;

public class LinearRegressionResponseFromPyReader : CalculationResponse
{
    public string id { get; set; }
    public LinearRegressionResult? result { get; set; }
    public Error Error { get; set; }
}
