using BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;

namespace BRITELIX.Entities.Dtos.PyReaderResponses.Cubic4PL5PL
{
    /// <summary>
    /// Counterpart of Cubic4PL5PLResponseResult with camel-case names. inputDataTable may be null,
    /// while curveDataPoints and standardDataTable start empty.
    /// </summary>
    public class Cubic4PL5PLResponseResultToUI
    {
        public string method { get; set; }

        public List<object> coefficients { get; set; }

        public Cubic4PL5PLFunction function { get; set; }
        public List<StandardCurveDataPoints> curveDataPoints { get; set; } = [];
        public Cubic4PL5PLMetricsToUI metrics { get; set; }
        public List<StandardCurveDataElement>? inputDataTable { get; set; }

        public List<StandardCurveDataElement> standardDataTable { get; set; } = [];
    }

    /// <summary>
    /// Counterpart of Cubic4PL5PLMetrics with camel-case names; the total sum of squares is named
    /// tss here, not SS_Total.
    /// </summary>
    public class Cubic4PL5PLMetricsToUI
    {
        //residual sum of squares
        public double? rss { get; set; }

        //mean squared error
        public double? mse { get; set; }

        //total sum of squares
        public double? tss { get; set; }

        //coefficient of determination
        public double? rSquared { get; set; }

        //coefficient of determination adjusted for the number of predictors
        public double? adjustedRSquared { get; set; }

        //standard estimate of the error
        public double? syx { get; set; }
    }
}
