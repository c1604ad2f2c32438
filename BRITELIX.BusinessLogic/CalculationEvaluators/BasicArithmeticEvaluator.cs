/*
 * Evaluates a basic arithmetic calculation by resolving two operands, X and Y, and sending them
 * with an operator symbol to an external calculation service. ExecuteAsync maps the operator,
 * calls GetData to build the request payload, posts it through the base class's
 * GetAnalyticResponse, and turns either an error or the parsed response into the result object.
 * Each operand comes from a previous calculation, which is run again through EvaluationFactory,
 * from channel measurements, or from a plain numeric value. When both operands are element lists,
 * they are narrowed to the wells they share. Exceptions raised in GetData reach ExecuteAsync,
 * which returns them as API errors.
 */
using AutoMapper;
using Microsoft.Extensions.Configuration;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;
using BRITELIX.Entities.Dtos.PyReaderResponses.BasicBlank;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.BusinessLogic.CalculationEvaluators;

public class BasicArithmeticEvaluator : AbstractEvaluator
{
    /// <summary>
    /// Holds the operand sources, channels, literal values and operator that drive this evaluation.
    /// </summary>
    private BasicArithmeticDto _basicArithmeticDto;
    private ScreenDto _screen;
    private HttpClient _httpClient;
    private const string _separator = "||";
    private const string _basicCalculationEndpoint = "basic_calculation";

    public BasicArithmeticEvaluator(
        IConfiguration configuration,
        IMapper mapper,
        BasicArithmeticDto basicArithmeticDto,
        ScreenDto screen,
        HttpClient httpClient)
        : base(configuration, mapper)
    {
        _basicArithmeticDto = basicArithmeticDto;
        _screen = screen;
        _httpClient = httpClient;
    }

    public override async Task<object> ExecuteAsync()
    {
        try
        {
            string url = CalculationApiAddress + _basicCalculationEndpoint;
            string operatorSymbol = GetOperator(_basicArithmeticDto);
            (RequestPayload request, var xData, var yData) = await GetData(operatorSymbol);

            // GetData fills Method and Params only when at least one operand resolved, so both
            // being null means neither X nor Y produced data.
            if (request.Method == null && request.Params == null)
            {
                return ErrorFromApi("");
            }

            var analyticResponse = await GetAnalyticResponse<Basic_BlankArithmeticResponseFromPyReader>(request, url, _httpClient);

            // A null response is not treated as an error here and is passed on to
            // GetParseResponseResult.
            if (analyticResponse != null && analyticResponse.Error != null)
            {
                return ErrorFromPyReader(analyticResponse);
            }

            // Scalar operands are doubles, so the as casts turn them into null and only
            // element-list operands reach the parser.
            return GetParseResponseResult(analyticResponse, 
                xData as List<DataElement>,
                yData as List<DataElement>);
        }
        catch (Exception e)
        {
            // Also catches exceptions rethrown by GetData, such as a malformed calculation id or
            // an empty previous result list.
            return ErrorFromApi(e.Message.ToString());
        }
    }

    /// <summary>
    /// Runs the stored evaluation for calculationId through a new evaluator and returns its element
    /// list, the first value of a numeric list, or null.
    /// </summary>
    public async Task<object> GetPreviousCalculationResponse(Guid calculationId)
    {
        var calculationSequence = GetEvaluationSequence(calculationId);
        var basicArithmeticParams = calculationSequence?.Attributes.Value as BasicArithmeticDto;
        var operationX = basicArithmeticParams?.OperationX.Value?.Split(_separator)?.ToList();
        var operationY = basicArithmeticParams?.OperationY.Value?.Split(_separator)?.ToList();
        var evaluator = EvaluationFactory.EvaluatorInstance(
            _configuration,
            _mapper,
            calculationSequence,
            _screen,
            _httpClient);

        var response = await evaluator.ExecuteAsync();
        var dataSet = response as DataSet;
        object xValues = dataSet?.Data as List<DataElement>;
        if (xValues is null)
        {
            var xPoints = dataSet?.Data as List<double?>;
            if (xPoints is not null)
            {
                // For example, Data of [2.5, 3.0] yields 2.5; an empty list makes First throw.
                xValues = xPoints.First();
            }
            else
            {
                xValues = null;
            }
        }
        
        return xValues;
    }
    
    /// <summary>
    /// Parses the operator name case-insensitively, so "multiply" maps to MULTIPLY and then to "*";
    /// an unknown or missing name yields an empty symbol instead of throwing.
    /// </summary>
    private static string GetOperator(BasicArithmeticDto basicCalculation)
    { 
        var parsedOperator = Enum.TryParse<Operator>(basicCalculation?.@operator.Value?.ToString(),
                ignoreCase: true, out var operatorEnum);

        var operatorSymbol = parsedOperator ? operatorEnum switch
        {
            Operator.PLUS => "+",
            Operator.MULTIPLY => "*",
            Operator.MINUS => "-",
            Operator.DIVIDE => "/",
            _ => "",
        } : "";
        
        return operatorSymbol;
    }

    /// <summary>
    /// Resolves X and Y and returns the request together with both operands, so ExecuteAsync can
    /// reuse them when parsing the response.
    /// </summary>
    private async Task<(RequestPayload, object, object)> GetData(string operatorSymbol)
    {
        var request = new RequestPayload();
        var dataSets = new List<DataSet>();
        dynamic xData = null;
        dynamic yData = null;
        try
        {
            string operationXCalculation = _basicArithmeticDto?.OperationX.Value;
            string operationYCalculation = _basicArithmeticDto?.OperationY.Value;
            var operationXData = ParseDataSource(operationXCalculation);
            var operationYData = ParseDataSource(operationYCalculation);
            if (operationXData is not null)
            {
                if (operationXData.Type == CalculationDataSource.PREVIOUS_RESULT)
                {
                    if (operationXData.CalculationId is not null)
                    {
                        // Guid.Parse throws on a malformed id, and the exception flows to the
                        // catch below.
                        xData = await GetPreviousCalculationResponse(Guid.Parse(operationXData.CalculationId));
                    }
                }
                else if (operationXData.Type == CalculationDataSource.MEASUREMENT)
                {
                    if (operationXData is not null)
                    {
                        xData = GetDataElementMeasurements(operationXData.OperationId, _basicArithmeticDto?.ChannelX.Value);
                    }
                }
                else
                {
                    double xValue;
                    // A constant operand is parsed with the current culture, so "4.5" becomes 4.5,
                    // while text that is unparsable or missing gives null and the operand is left
                    // out.
                    xData = double.TryParse(_basicArithmeticDto?.ValueX.Value?.ToString(), out xValue) ? xValue : null;
                }
            }
            else
            {
                double xValue;
                xData = double.TryParse(_basicArithmeticDto?.ValueX.Value?.ToString(), out xValue) ? xValue : null;
            }

            if (operationYData is not null)
            {
                if (operationYData.Type == CalculationDataSource.PREVIOUS_RESULT)
                {
                    if (operationYData?.CalculationId is not null)
                    {
                        yData = await GetPreviousCalculationResponse(Guid.Parse(operationYData.CalculationId));
                    }
                }
                else if (operationYData.Type == CalculationDataSource.MEASUREMENT)
                {
                    if (operationYData is not null)
                    {
                        yData = GetDataElementMeasurements(operationYData.OperationId, _basicArithmeticDto?.ChannelY.Value);
                    }
                }
                else
                {
                    double yValue;
                    yData = double.TryParse(_basicArithmeticDto?.ValueY.Value, out yValue) ? yValue : null;
                }
            }
            else
            {
                double yValue;
                yData = double.TryParse(_basicArithmeticDto?.ValueY.Value?.ToString(), out yValue) ? yValue : null;
            }

            // Commonize
            if (xData is List<DataElement> xDataElements &&
                yData is List<DataElement> yDataElements)
            {
                // Collects the (WellX, WellY) pairs present in both lists; for example, X wells
                // (1,1),(1,2) and Y wells (1,2),(2,2) leave only (1,2).
                var commonWells = xDataElements
                    .Select(a => (a.WellX, a.WellY))
                    .Intersect(yDataElements.Select(b => (b.WellX, b.WellY)))
                    .ToHashSet();

                // Filtering keeps each list's own order and any repeated elements for shared
                // wells.
                xData = xDataElements.Where(d => commonWells.Contains((d.WellX, d.WellY))).ToList();
                yData = yDataElements.Where(d => commonWells.Contains((d.WellX, d.WellY))).ToList();
            }
            
            if (xData != null)
            {
                // The "x" and "y" names label the operands in the payload; a null operand is
                // skipped, so the service may receive a single data set.
                dataSets.Add(new DataSet("x", xData));
            }
            if (yData != null)
            {
                dataSets.Add(new DataSet("y", yData));
            }

            // Without any data set, the request keeps its null Method and Params, which
            // ExecuteAsync reports as an error.
            if (dataSets.Count > 0)
            {
                var dataToPost = new RequestParams(operatorSymbol, dataSets, null, false, false);
                // Each request gets a fresh identifier.
                request.Id = Guid.NewGuid();
                request.Method = _basicCalculationEndpoint;
                request.Params = dataToPost;
            }
        }
        // Will catch exception in Execute
        catch (Exception e)
        {
            // The rethrown exception keeps only the message, not the original type or stack trace.
            throw new Exception(e.Message);
        }

        return (request, xData, yData);
    }
}
