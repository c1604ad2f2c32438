/*
 * Parameters for a calculation request: an operator, the data sets, the metrics, and weighted and
 * forced-to-zero flags, all set by the constructor.
 */
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities.Dtos.Calculations.RequestResponse;

public class RequestParams
{
    public RequestParams(string @operator, List<DataSet> dataset, List<Statistic> metrics, bool weighted, bool forcedToZero)
    {
        Operator = @operator;
        Data_sets = dataset;
        this.metrics = metrics;
        this.weighted = weighted;
        forced_to_zero = forcedToZero;
    }

    public string Operator { get; set; }

    /// <summary>
    /// The constructor argument replaces this new() default, so passing a null dataset leaves
    /// Data_sets null.
    /// </summary>
    public List<DataSet> Data_sets { get; set; } = new();

    public List<Statistic> metrics { get; set; }

    public bool? weighted { get; set; }

    public bool? forced_to_zero { get; set; }

}
