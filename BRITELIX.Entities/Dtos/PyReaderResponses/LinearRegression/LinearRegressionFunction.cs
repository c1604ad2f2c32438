/*
 * Coefficients a and b of the regression function; null when absent.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;

public class LinearRegressionFunction
{
    public double? a { get; set; }
    public double? b { get; set; }
}
