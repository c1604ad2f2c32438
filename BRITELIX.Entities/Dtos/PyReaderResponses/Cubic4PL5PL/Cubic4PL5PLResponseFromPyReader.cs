using System.Text.Json.Serialization;
using BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;

namespace BRITELIX.Entities.Dtos.PyReaderResponses.Cubic4PL5PL
{
    /// <summary>
    /// Property names mirror the response keys in lower and snake case. Renaming one changes which
    /// key it binds to.
    /// </summary>
    public class Cubic4PL5PLResponseFromPyReader : CalculationResponse
    {
        public string id { get; set; } 

        public Cubic4PL5PLResponseResult result { get; set; }

        public Error Error { get; set; }
    }

    public class Cubic4PL5PLResponseResult
    {
        public string method { get; set; }

        /// <summary>
        /// Entries are typed object, so any JSON shape is accepted; System.Text.Json delivers them
        /// as JsonElement.
        /// </summary>
        public List<object> coefficients { get; set; }

        public Cubic4PL5PLFunction function { get; set; }

        /// <summary>
        /// Only this member goes through SnakeCaseJsonConverter. It starts empty rather than null.
        /// </summary>
        [JsonConverter(typeof(SnakeCaseJsonConverter<List<StandardCurveDataPoints>>))] 
        public List<StandardCurveDataPoints> Curve_Data_Points { get; set; } = [];

        public Cubic4PL5PLMetrics metrics { get; set; }
        /// <summary>
        /// No initializer, unlike Curve_Data_Points, so this list can be null.
        /// </summary>
        public List<Cubic4PL5PLAdditionalTableDetails> Additional_Table_Details { get; set; }
    }

    public class Cubic4PL5PLAdditionalTableDetails
    {
        // y-corrected   
        public string identifier { get; set; } = string.Empty;

        public List<string> coordinates { get; set; } = [];

        // list of concentrations
        public List<double?> x { get; set; } = [];

        // list of raw data
        public List<double?> y { get; set; } = [];

        // list of prediction from y-values
        public List<double?> x_predicted { get; set; } = [];

        // difference between x and x-predicted
        public List<double?> x_difference { get; set; } = [];
        /// <summary>
        /// cv is a single value, not a per-point list like its neighbours.
        /// </summary>
        public double? cv { get; set; } 

        // list of corrected y-values 
        public List<double?> y_corrected { get; set; } = [];
        /// <summary>
        /// One value, while y_corrected holds an entry per point.
        /// </summary>
        public double? y_corrected_mean { get; set; } 

        // predicted values for curve generation
        public List<double?> curve_y { get; set; } = [];
    }

    /// <summary>
    /// Every coefficient is nullable; none is guaranteed present.
    /// </summary>
    public class Cubic4PL5PLFunction
    {
        public double? a { get; set; }
        public double? b { get; set; }
        public double? c { get; set; }
        public double? d { get; set; }
        public double? g { get; set; }
    }

    /// <summary>
    /// By the usual definition, R_Squared = 1 − RSS / SS_Total. For example, RSS 2 and SS_Total 50
    /// give 0.96. Any value may be null.
    /// </summary>
    public class Cubic4PL5PLMetrics
    {
        //residual sum of squares
        public double? RSS { get; set; }

        //mean squared error
        public double? MSE { get; set; }

        //total sum of squares
        public double? SS_Total { get; set; }

        //coefficient of determination
        public double? R_Squared { get; set; }

        //coefficient of determination adjusted for the number of predictors
        public double? Adjusted_R_Squared { get; set; }

        //standard estimate of the error
        public double? SYX { get; set; }
    }
}
