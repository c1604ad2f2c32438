/*
 * Computes statistics for a calculation by building a request from the stored calculation
 * attributes and sending it to an external analytics service; a separate static class holds
 * descriptive and regression helpers. ExecuteAsync calls GetRequestPayload. That method reads the
 * data source, channel and operators through GetStatCalculationProperties and loads data elements
 * from a previous calculation result or from measurements. It then shapes them into data sets per
 * sample group or per well, depending on whether the attributes are StatisticsDto or
 * KineticStatisticsDto. The service reply is unwrapped into its result or turned into an error
 * object, and exceptions are returned as errors rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Microsoft.Extensions.Configuration;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;
using BRITELIX.Entities.Dtos.PyReaderResponses.Statistics;
using BRITELIX.Entities.EnumTypes;
using System.Net.Http;
using System.Threading.Tasks;

namespace BRITELIX.BusinessLogic.CalculationEvaluators;

public static class StatisticFunctions
{
    /// <summary>
    /// Arithmetic mean; a null or empty list gives 0 rather than NaN.
    /// </summary>
    public static double Mean(List<double> values)
    {
        if (values != null && values.Count > 0)
        {
            return values.Sum() / values.Count;
        }

        return 0;
    }

    /// <summary>
    /// Population standard deviation, dividing by n rather than n-1: [2,4,4,4,5,5,7,9] has mean 5
    /// and squared deviations summing to 32, so 32/8 = 4 and the result is 2. Null or empty input
    /// gives 0.
    /// </summary>
    public static double StdDev(List<double> values)
    {
        if (values != null && values.Count > 0)
        {
            var mean = Mean(values);
            var sum = values.Select(e => Math.Pow(e - mean, 2)).Sum();
            return Math.Sqrt(sum / values.Count);
        }

        return 0;
    }

    /// <summary>
    /// Coefficient of variation as stdDev/mean; a zero mean yields Infinity or NaN from double
    /// division, and null or empty input gives 0.
    /// </summary>
    public static double Cv(List<double> values)
    {
        if (values != null && values.Count > 0)
        {
            var stdDev = StdDev(values);
            var mean = Mean(values);
            return stdDev / mean;
        }

        return 0;
    }

    /// <summary>
    /// Mean squared error over actual.Count items; predicted must have at least as many entries,
    /// and an empty actual list gives 0/0, which is NaN.
    /// </summary>
    public static double Mse(List<double> actual, List<double> predicted)
    {
        var sum = 0.0;
        for (var i = 0; i < actual.Count; i++)
        {
            sum += Math.Pow(predicted[i] - actual[i], 2);
        }

        return sum / actual.Count;
    }

    /// <summary>
    /// Square of the Pearson correlation, built from running sums. For x=[1,2,3] and y=[2,4,6], num
    /// = 3*28 - 6*12 = 12 and denom = sqrt(6*24) = 12, so r = 1 and the result is 1. If either list
    /// is constant, its denominator factor becomes 0.
    /// </summary>
    public static double RSquared(List<double> xValues, List<double> yValues)
    {
        var n = xValues.Count;

        // Total sum of X and Y
        var sumtX = xValues.Sum();
        var sumtY = yValues.Sum();

        // Sum of product of x and y
        var sumXY = 0.0;
        var sumX2 = 0.0;
        var sumY2 = 0.0;
        for (var i = 0; i < n; i++)
        {
            sumXY = sumXY + (xValues[i] * yValues[i]);
            sumX2 = sumX2 + Math.Pow(xValues[i], 2);
            sumY2 = sumY2 + Math.Pow(yValues[i], 2);
        }

        // R is correlation.
        var num = (n * sumXY) - (sumtX * sumtY);
        var denom1 = (n * sumX2) - Math.Pow(sumtX, 2);
        var denom2 = (n * sumY2) - Math.Pow(sumtY, 2);
        var denom = Math.Sqrt(denom1 * denom2);

        var r = num / denom;
        var rSquared = Math.Pow(r, 2);
        return rSquared;
    }

    /// <summary>
    /// Sum of squared pairwise differences; the loop runs over xValues, so yValues must be at least
    /// as long.
    /// </summary>
    public static double Rss(List<double> xValues, List<double> yValues)
    {
        var sum = 0.0;
        for(var i = 0; i < xValues.Count; i++)
        {
            sum += Math.Pow(xValues[i] - yValues[i], 2);
        }

        return sum;
    }

    /// <summary>
    /// Sum of the squares of the raw values, e.g. [1,2,3] gives 14.
    /// </summary>
    public static double Tss(List<double> values)
    {
        return values.Sum(value => Math.Pow(value, 2));
    }

    /// <summary>
    /// Computes 1 - RSS/TSS with TSS taken from xValues: x=[1,2] and y=[1,3] give rss 1 and tss 5,
    /// so the result is 0.8.
    /// </summary>
    public static double AltRSquared(List<double> xValues, List<double> yValues)
    {
        var rss = Rss(xValues, yValues);
        var tss = Tss(xValues);
        return 1 - (rss / tss);
    }

    /// <summary>
    /// Square root of RSS divided by k-1; a single pair makes the divisor 0.
    /// </summary>
    public static double Syx(List<double> xValues, List<double> yValues)
    {
        var k = xValues.Count();
        return Math.Sqrt(Rss(xValues, yValues) / (k - 1));
    }
}

/// <summary>
/// StatisticsEvaluator class extends the AbstractEvaluator and provides specific functionality for statistics evaluations.
/// </summary>
public class StatisticsEvaluator(IConfiguration configuration, IMapper mapper,
    CalculationAttributes attributes, List<string> sampleTypePrefixes,
    HttpClient httpClient) :
    AbstractEvaluator(configuration, mapper)
{
    private CalculationAttributes _attributes = attributes;
    private List<string> _sampleTypePrefixes = sampleTypePrefixes;
    private readonly HttpClient _httpClient = httpClient;
    /// <summary>
    /// Executes the evaluation process asynchronously to perform the calculation using the provided data.
    /// </summary>
    /// <returns>A task representing the asynchronous operation that returns an object containing the evaluation results.</returns>
    public override async Task<object> ExecuteAsync()
    {
        try
        {
            var requestUrl = CalculationApiAddress + "statistics";
            var requestBody = await GetRequestPayload(_attributes);
            // Returns an API error with an empty message when the payload carries neither a method
            // nor parameters.
            if (requestBody.Method == null && requestBody.Params == null)
                return ErrorFromApi("");

            var result = await GetAnalyticResponse<StatisticalAnalysisResultDto>(requestBody, requestUrl, _httpClient);

            // A reply with no Error yields its Result, or null if the reply itself was null;
            // otherwise the service error is converted.
            return result?.Error == null ? result?.Result : ErrorFromPyReader(result);
        }
        catch (Exception ex)
        {
            // Any failure, including those rethrown by GetRequestPayload, is returned as an error
            // object instead of being thrown.
            return ErrorFromApi(ex.Message);
        }
    }

    /// <summary>
    /// Retrieves the request payload based on the given calculation attributes (sample type statistics or kinetic statistics).
    /// </summary>
    /// <param name="attributes">The calculation attributes containing the information needed to generate the request payload.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the generated request payload.</returns>
    private async Task<RequestPayload> GetRequestPayload(CalculationAttributes attributes)
    {
        try
        {
            var (rawDataSource, calculationType, channel, operators)
                = GetStatCalculationProperties(attributes);

            // Kinetic attributes always give a null statistics type and so select
            // kinetic_statistics; a StatisticsDto whose valueX is null would select it too.
            var method = calculationType == null ? "kinetic_statistics" : "statistics";

            var payload = new RequestPayload
            {
                Id = Guid.NewGuid(),
                Method = method
            };

            // Without parseable metadata, the payload is returned with Params left null.
            var metadata = ParseDataSource(rawDataSource);
            if(metadata != null)
            {
                // A previous result is used only when its id parses as a GUID and the response is
                // a List<DataElement>; otherwise, as for unlisted source types, no data is loaded.
                var previousCalculationResults = metadata.Type switch
                {
                    CalculationDataSource.PREVIOUS_RESULT => Guid.TryParse(metadata.CalculationId, out Guid calculationId) ?
                         await GetPreviousCalculationResponse(calculationId, _httpClient) as List<DataElement>
                         : null,
                    CalculationDataSource.MEASUREMENT => GetDataElementMeasurements(metadata.OperationId, channel, null),
                    _ => null
                };

                // If no data was loaded, or the attributes are of another type, Params stays null.
                payload.Params = previousCalculationResults is null ? null :
                    (attributes is StatisticsDto statisticsDto) ?
                        BuildSampleTypeStatisticsParams(attributes, previousCalculationResults)
                        : (attributes is KineticStatisticsDto kineticStatistics) ?
                                BuildKineticStatisticsParams(attributes, previousCalculationResults)
                                : null;
            }

            return payload;
        }
        catch (Exception ex)
        {
            // Rewraps the failure as a plain Exception that carries only the message.
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Reads the data source, the statistics type (valueX), the channel and the operators from
    /// either DTO; kinetic attributes have no type, and any other class gives all nulls.
    /// </summary>
    private (string rawDataSource, string? statisticsType, OpticalChannel? channel, List<Statistic>? ops)
        GetStatCalculationProperties(CalculationAttributes attributes)
    {
        return attributes switch
        {
            StatisticsDto statisticsDto => (statisticsDto.OperationX.Value,
                statisticsDto?.valueX.Value, statisticsDto?.channelX.Value, statisticsDto?.operators.Value),
            KineticStatisticsDto kineticStatisticsDto => (kineticStatisticsDto.OperationX.Value,
                null, kineticStatisticsDto?.channelX.Value, kineticStatisticsDto?.operators.Value),
            _ => (null, null, null, null)
        };
    }

    private RequestParams BuildSampleTypeStatisticsParams(CalculationAttributes attributes,
        List<DataElement> dataElements)
    {
        var (_, statisticsType, _, operators) = GetStatCalculationProperties(attributes);

        var sampleGroups = CalculationData?.ScreenDto?.Protocol?.PlateMap.Value?.DefinedSampleGroups.Value;
        // Returns null when the plate map defines no sample groups or when no sample type prefixes
        // are configured.
        if (sampleGroups?.Count > 0)
        {
            if (!(_sampleTypePrefixes?.Count > 0)) 
                return null; 
            
            // "all" keeps every configured prefix; any other type keeps only that one prefix.
            var selectedPrefixes = statisticsType == "all" ?
                _sampleTypePrefixes : [statisticsType];

            // Names each group as its prefix followed by its sample index, e.g. prefix S and index
            // 3 give S3.
            var selectedSampleGroups = 
                sampleGroups.FindAll(group => selectedPrefixes.Contains(group.Prefix.Value))
                            .Select(group => $"{group.Prefix.Value ?? string.Empty}{group.SampleIndex.Value?.ToString() ?? string.Empty}")
                            .ToList();

            if (selectedSampleGroups.Count <= 0) 
                return null;
            
            // Only group names that match some element Identifier become data sets, each holding
            // every element with that identifier, in sample-group order.
            var elementIds = dataElements.Select(element => element.Identifier).ToHashSet();
                    
            var dataSets = selectedSampleGroups.Where(elementIds.Contains)
                .Select(id =>
                    new DataSet(id, dataElements.Where(e => e.Identifier == id).ToList()))
                .ToList();

            return new RequestParams("", dataSets, operators, false, false);
        }

        return null;
    }

    /// <summary>
    /// Merges elements per well. Elements without coordinates are dropped, the X and Y lists of all
    /// elements in a well are concatenated with null entries removed, and the identifier and well
    /// position come from the first element.
    /// </summary>
    private RequestParams BuildKineticStatisticsParams(CalculationAttributes attributes,
        List<DataElement> dataElements)
    {
        var (_, _, _, operators) = GetStatCalculationProperties(attributes);

        // Grouping data elements by well
        var groupedResulted = dataElements
            .Where(de => !string.IsNullOrEmpty(de.Coordinates))
            .GroupBy(de => de.Coordinates) // Group by Coordinates (well)
            .Select(g => new DataElement
            {
                Coordinates = g.Key, // Well identifier stays the same
                Identifier = g.First().Identifier, // Sample Identifier stays the same
                X = g.SelectMany(de => de.X ?? []).Where(x => x.HasValue).ToList(), // Flatten X arrays
                Y = g.SelectMany(de => de.Y ?? new List<double?>()).Where(x => x.HasValue).ToList(), // Flatten Y arrays
                WellX = g.First().WellX,
                WellY = g.First().WellY,
            })
            .ToList();

        // All wells go into a single data set.
        var dataSets = new List<DataSet> { new DataSet("well data", groupedResulted) };

        return new RequestParams("", dataSets, operators, false, false);
    }
}
