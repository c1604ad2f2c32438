/*
 * Holds one table's details column-wise: a single cv and identifier, then lists whose entries at
 * the same index are read together, covering the same fields a DataPoint holds as a row.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;

public class AdditionalTableDetailsDto
{
    // Simple types
    public double? cv { get; set; }
    public string identifier { get; set; } = string.Empty;

    // Parallel arrays - one for each property
    public List<string?> coordinates { get; set; } = new();
    public List<double?> x_values { get; set; } = new();
    public List<double?> y_values { get; set; } = new();
    public List<double?> x_predicted { get; set; } = new();
    public List<double?> x_difference { get; set; } = new();
    public List<double?> curve_y { get; set; } = new();
}
