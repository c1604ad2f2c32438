/*
 * Statistical results as a list of labelled entries, each with nullable mean, median, Std, Cv,
 * sum, min and max; the list starts empty.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses.Statistics;

public class StatisticalMetricsDto
{
    public List<StatisticalMetricDto> Metrics { get; set; } = new();
}

public class StatisticalMetricDto
{
    public string? Label { get; set; }
    public double? Mean { get; set; }
    public double? Median { get; set; }
    public double? Std { get; set; }
    public double? Cv { get; set; }
    public double? Sum { get; set; }
    public double? Min { get; set; }
    public double? Max { get; set; }
}
