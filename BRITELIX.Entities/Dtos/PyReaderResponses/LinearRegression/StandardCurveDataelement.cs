/*
 * A named table: an identifier with its list of DataPoint rows.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;

public class StandardCurveDataElement
{
    public string identifier { get; set; } = string.Empty;
    public List<DataPoint> dataPoints { get; set; } = [];
}
