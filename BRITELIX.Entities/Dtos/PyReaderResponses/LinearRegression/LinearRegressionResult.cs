/*
 * Regression result with method, coefficients, fit metrics, curve points and column-form table
 * details; property names use underscores, and only the curve points get a dedicated converter.
 */
using BRITELIX.Entities.Converters;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;

public class LinearRegressionResult
{
    public string? method { get; set; }
    public LinearRegressionFunction? function { get; set; }
    public LinearRegressionmetrics? metrics { get; set; }
    /// <summary>
    /// Curve points are read and written through SnakeCaseJsonConverter instead of the default
    /// handling.
    /// </summary>
    [JsonConverter(typeof(SnakeCaseJsonConverter<List<StandardCurveDataPoints>>))]
    public List<StandardCurveDataPoints> Curve_Data_Points { get; set; } = new();
    public List<AdditionalTableDetailsDto>? Additional_Table_Details { get; set; }
}
