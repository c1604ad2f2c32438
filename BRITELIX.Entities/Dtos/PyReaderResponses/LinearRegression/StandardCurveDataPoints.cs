/*
 * One x/y coordinate pair on the curve; either may be null.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;

public class StandardCurveDataPoints
{
    public double? xCoordinate { get; set; }
    public double? yCoordinate { get; set; }
}
