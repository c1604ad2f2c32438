/*
 * Base class for calculation evaluators: each subclass implements ExecuteAsync and uses the
 * helpers here to turn screen data into inputs for a remote calculation API and to turn its
 * replies back into data sets. Most helpers read the CalculationData property, so it must be set
 * before they are called; while it is null they return null or an empty list. Source strings of
 * the form "type||ordinal||name" are resolved either to measurement operations in the protocol's
 * measurement sequence or to earlier calculations in its evaluation sequence.
 * GetDataElementMeasurements joins raw well measurements with plate-map sample groups and
 * path-length correction. GetAnalyticResponse posts a payload and picks deserialization options
 * from the request's method name, and GetParseResponseResult maps the reply back onto the input
 * wells.
 */
using AutoMapper;
using Microsoft.Extensions.Configuration;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.PyReaderResponses;
using BRITELIX.Entities.Dtos.PyReaderResponses.BasicBlank;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.Entities.Converters;
using System.Text.Encodings.Web;
using System.Text;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace BRITELIX.BusinessLogic.CalculationEvaluators;

/// <summary>
/// Subclasses supply ExecuteAsync; GetPreviousCalculationResponse relies on that to re-run an
/// earlier evaluation step and read its DataSet.
/// </summary>
public abstract class AbstractEvaluator
{
    /// <summary>
    /// Kept so EvaluationFactory can build further evaluators with the same configuration and
    /// mapper.
    /// </summary>
    protected IConfiguration _configuration;
    protected IMapper _mapper;

    /// <summary>
    /// Separates the parts of a data-source string, e.g. three parts for a measurement reference
    /// and two for a previous calculation.
    /// </summary>
    private const string _separator = "||";

    const string _blank_values = "blank_values";
    const string _standard_values = "standard_values";
    const string _input_data = "input_data";

    public abstract Task<dynamic?> ExecuteAsync();

    private JsonSerializerOptions camelCaseOptions = new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters =
        {
            new JsonStringEnumMemberConverter(JsonNamingPolicy.CamelCase)
        }
    };
    private JsonSerializerOptions snakeCaseOptions = new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower
    };


    /// <summary>
    /// Read once in the constructor from the "CalculationApiAddress" configuration key; it is an
    /// empty string when the key is missing.
    /// </summary>
    public string CalculationApiAddress { get; set; }
    /// <summary>
    /// Shared state for all helpers: the screen, its protocol and the raw measurements. Most
    /// helpers return null or an empty list while it is unset.
    /// </summary>
    public CalculationDataDto? CalculationData { get; set; }

    public AbstractEvaluator(IConfiguration configuration, IMapper mapper)
    {
        _configuration = configuration;
        _mapper = mapper;
        CalculationApiAddress = configuration["CalculationApiAddress"] ?? "";
    }

    /// <summary>
    /// Returns null for null input, for input with fewer than two parts, when parsing fails, or
    /// when no matching operation or calculation exists.
    /// </summary>
    public OperationMetadata? ParseDataSource(string operationValue)
    {
        var parts = operationValue?.Split(_separator);
        if (parts is not null && parts.Length > 1)
        {
            // The measurement form needs three or more parts: an OperationType name
            // (case-insensitive; Enum.TryParse also accepts numeric text), an integer ordinal and
            // an exact display name. If this check fails, the input is tried as a calculation
            // reference instead.
            if (parts.Length > 2 && Enum.TryParse(parts[0], true, out OperationType operationType) && int.TryParse(parts[1], out int iValue))
            {
                var displayName = parts[2];
                // All three of type, ordinal and display name must match. If the three-part form
                // parses but nothing matches, the method returns null and does not try the
                // calculation branch.
                var op = CalculationData?.ScreenDto?.Protocol?.MeasurementSequenceDtos.Value.GetFlattenedMeasurements()
                    .Find(i => (i.Type.Value == operationType) && i.Ordinal.Value == iValue && i.DisplayName.Value == displayName);
                if (op is not null)
                {
                    // A measurement source carries the operation id and the operation's Name, not
                    // its display name.
                    return new OperationMetadata()
                    {
                        Type = CalculationDataSource.MEASUREMENT,
                        Name = op.Name.Value ?? "",
                        OperationId = op.Id.Value
                    };
                }
            }
            else
            {
                // Reached for two-part input, or for longer input whose first part is not an
                // OperationType; here only the first two parts are used, as CalculationType and
                // ordinal.
                if (Enum.TryParse(parts[0], true, out CalculationType calculationType) && int.TryParse(parts[1], out int iParseValue))
                {
                    //get all calculation from evaluationsequences
                    var calc = CalculationData?.ScreenDto?.Protocol?.EvaluationSequenceDtos.Value?.Find(i => (i.Type.Value == calculationType) && i.Ordinal.Value == iParseValue);
                    if (calc is not null)
                    {
                        // A previous-result source uses the calculation's DisplayName and stores
                        // its Guid id as a string.
                        return new OperationMetadata()
                        {
                            Type = CalculationDataSource.PREVIOUS_RESULT,
                            Name = calc.DisplayName.Value ?? "",
                            CalculationId = calc.Id.Value.ToString()
                        };
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first evaluation step whose Guid id matches, or null when none matches or the
    /// protocol chain is missing.
    /// </summary>
    public CalculationDto? GetEvaluationSequence(Guid calculationId)
    {
        return CalculationData?.ScreenDto?.Protocol?.EvaluationSequenceDtos.Value?
                    .Find(e => e.Id.Value == calculationId);
    }

    public List<DataElement> GetDataElementMeasurements(int operationId, OpticalChannel? opticalChannel, string? sampleType = null)
    {
        // Pre-calculate once outside the loop
        var channel = opticalChannel.HasValue ? (int?)(opticalChannel + 1) : null;

        // Without a channel, a measurement matches when it has no disc or its disc has no channel.
        // With a channel, only measurements whose disc channel equals the shifted value match.
        var dataElements = CalculationData?.MeasurementsDto?
            .FindAll(e =>
                e.OperationId == operationId &&
                ((e.Disc == null && channel == null) || e.Disc?.Channel == channel)
            )
            ?.Select(item =>
            {
                // Make '04' -> 'D' conversion locally so we don't mutate a DTO object.
                string well = HelperFunctions.GetLetter(item.WellY - 1) + item.WellX.ToString();
                // A well missing from the plate map yields a default pair with a null Value, so
                // that measurement is dropped.
                var sampleGroup = GetSampleGroup(well);
                var measurementResult = sampleGroup.Value;
                if (measurementResult is null)
                    return null;
                // The corrected value depends on the operation's attributes; pathLength is
                // non-null only for absorbance monochromator operations with path-length
                // correction turned on.
                var (op, pathLength) = GetOperationAttributes(operationId);
                var finalResult = HelperFunctions.GetCorrectedMeasurementResult(item.Result, pathLength, op);
                // sampleType must equal the enum member name exactly, because the comparison is a
                // case-sensitive string match on Type.ToString().
                if (sampleType is not null
                    && measurementResult.Type.Value.ToString() != sampleType)
                    return null;
                // Null or NaN results are skipped rather than passed on as gaps.
                if (finalResult == null || Double.IsNaN((double)finalResult))
                    return null;
                {
                    // X holds the concentration, or stays empty when none is known. Y holds the
                    // corrected reading. Identifier is prefix plus sample index, which is the form
                    // GetBlankInputData filters on.
                    var de = new DataElement
                    {
                        Coordinates = well,
                        Identifier = $"{measurementResult.Prefix.Value}{measurementResult.SampleIndex.Value}",
                        X = measurementResult.Concentration.Value.HasValue
                            ? new List<double?>(1)
                {
                    measurementResult.Concentration.Value
                }
                            : new List<double?>(),
                        Y = new List<double?>(1)
                {
                    finalResult
                },
                        WellX = item.WellX,
                        WellY = item.WellY,
                        WellMeasurementIds = new List<int>() { item.Id },
                        isExcluded = item.isExcluded ?? false
                    };
                    return de;
                }
            })
            .Where(static de => de != null)
        .ToList() ?? new List<DataElement>();
        return dataElements;
    }

    /// <summary>
    /// Get Sample measurement results from Plate Map by well id
    /// </summary>
    public KeyValuePair<string, SampleGroupDto> GetSampleGroup(String well)
    {
        var plateMap = CalculationData?.ScreenDto?.Protocol?.PlateMap;
        if (plateMap is not null && plateMap.Value.Value is not null)
        {
            var map = plateMap.Value.Value;
            if (map.Map.Value is not null)
                return map.Map.Value.Find(s => s.Key == well);
        }
        return new KeyValuePair<string, SampleGroupDto>();
    }

    /// <summary>
    /// Always returns a DataSet, typed as dynamic. It is empty when the response, its result or its
    /// data is null or empty.
    /// </summary>
    public dynamic? GetParseResponseResult(Basic_BlankArithmeticResponseFromPyReader responseObject, List<DataElement>? xData, List<DataElement>? yData = null)
    {
        DataSet dataSet = new(string.Empty, new List<double>());
        List<dynamic> data = responseObject?.Result?.Data ?? new List<object>();
        if (data != null && data.Count > 0)
        {
            // A single item is read as a scalar: it is parsed as a double, or becomes null if it
            // cannot be parsed, and Data holds that one value.
            if (data.Count == 1)
            {
                dataSet.Data = data
                        .Select(x => double.TryParse(x?.ToString(), out double result) ? result as double? : null)
                        .ToList();
            }
            else
            {
                // With more than one item, each item is deserialized as a DataElement and nulls
                // are removed. Elements are matched to inputs by Coordinates.
                dataSet.Data = data
                    .Select(item => (DataElement?)JsonSerializer.Deserialize<DataElement>(item))
                    .Where(dataElement => dataElement is not null)
                    .Select(dataElement =>
                    {
                        var xDataItemExcluded = xData?.FirstOrDefault(x => x.Coordinates == dataElement.Coordinates)?.isExcluded;
                        var yDataItemExcluded = yData?.FirstOrDefault(y => y.Coordinates == dataElement.Coordinates)?.isExcluded;
                        // When the well is found in both inputs, it is excluded only if both
                        // inputs exclude it; when found in one, that flag is used; otherwise it is
                        // false. Example: x excluded and y not gives false.
                        dataElement.isExcluded =
                        (xDataItemExcluded is not null && yDataItemExcluded is not null) ? 
                        (xDataItemExcluded.Value && yDataItemExcluded.Value) : (xDataItemExcluded ?? yDataItemExcluded ?? false);

                        // Replaces any ids in the response with the ids of the matching x and y
                        // inputs, x first, duplicates removed. Example: x [12] and y [12, 15] give
                        // [12, 15].
                        dataElement.WellMeasurementIds =
                        (
                            (xData?.FirstOrDefault(x => x.Coordinates == dataElement.Coordinates)?.WellMeasurementIds ?? Enumerable.Empty<int>())
                            .Concat(yData?.FirstOrDefault(y => y.Coordinates == dataElement.Coordinates)?.WellMeasurementIds ?? Enumerable.Empty<int>())
                            .Distinct().ToList()
                        )!;
                        return dataElement;
                    }).ToList();
            }
        }

        return dataSet;
    }

    public async Task<T?> GetAnalyticResponse<T>(RequestPayload requestPayload, string url, HttpClient httpClient)
        where T : CalculationResponse
    {
        try
        {
            // Despite its name, this uses camelCase property names and camelCase enum strings for
            // the outgoing request.
            var snakeCaseOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                Converters =
                {
                    new JsonStringEnumMemberConverter(JsonNamingPolicy.CamelCase)
                }
            };
            var jsonString = JsonSerializer.Serialize(requestPayload, snakeCaseOptions);
            if (!string.IsNullOrEmpty(jsonString))
            {
                var payLoad = new StringContent(jsonString, Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(url ?? "", payLoad);
                // The body is read whatever the HTTP status code, so error replies are also
                // deserialized into T.
                var responseContent = await response.Content.ReadAsStringAsync();
               
                T? res;

                
                // If Method is null, the reply is deserialized with the same camelCase options
                // used for the request.
                if (requestPayload.Method != null)
                {
                    if (new List<string>
                    {
                        "basic_calculation",
                        "blank_correction",
                        "statistics",
                        "kinetic_statistics"
                    }.Contains(requestPayload.Method))
                    {
                        // Replies from these four methods use snake_case names, and nullable
                        // double arrays are read through the generic converter.
                        snakeCaseOptions = new JsonSerializerOptions
                        {
                            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
                            Converters =
                            {
                                new GenericNullableArrayConverter<double>()
                            }
                        };
                    }
                    else
                    {
                        // For every other method, names are matched exactly with no naming policy.
                        // Numbers may arrive as strings, and NaStringToDoubleConverter is applied
                        // to double values.
                        snakeCaseOptions = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = false,
                            NumberHandling = JsonNumberHandling.AllowReadingFromString,
                            Converters =
                            {
                                new NaStringToDoubleConverter()
                            }
                        };

                        // Only change naming policy for error responses
                        if (!string.IsNullOrEmpty(responseContent) && responseContent.Contains("\"error\": {\"code\":"))
                        {
                            snakeCaseOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower;
                        }
                    }
                }
               
                res = JsonSerializer.Deserialize<T>(responseContent, snakeCaseOptions);
                return res;
            }

        }
        catch (Exception ex)
        {
            // Any failure is rethrown as a plain Exception carrying only the message, so callers
            // do not see the original exception type or stack trace.
            throw new Exception(ex.Message);
        }

        // Reached only when serialization produced a null or empty string.
        return null;
    }

    /// <summary>
    /// Appends to the caller's lists, so repeated calls accumulate. Only the three-part measurement
    /// form is handled, looked up in the given screen rather than in CalculationData.
    /// </summary>
    public void GetOperationIdsAndNames(List<string>? parts, ScreenDto screen, List<int> operationIds, List<string> operationNames)
    {
        if (parts is not null && parts.Count > 2)
        {
            if (Enum.TryParse(parts[0], true, out OperationType operationType) &&
    int.TryParse(parts[1].ToString(), out int iValue))
            {
                var displayName = parts[2];
                var op = screen?.Protocol?.MeasurementSequenceDtos.Value
                    .GetFlattenedMeasurements()
                    .Find(i => (i.Type.Value == operationType) && i.Ordinal.Value == iValue && i.DisplayName.Value == displayName);

                if (op is not null)
                {
                    operationIds.Add(op.Id.Value);

                    // The id is added even when the name is null, so the two lists can differ in
                    // length.
                    if (op.Name.Value is not null)
                    {
                        operationNames.Add(op.Name.Value);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Example: partsX resolving to operation 5 and partsY to operation 7 returns every result in
    /// screen.Results with OperationId 5 or 7.
    /// </summary>
    public List<WellMeasurementDto> GetWellMeasurements(ScreenDto screen, List<string>? partsX, List<string>? partsY)
    {
        List<WellMeasurementDto> wellMeasurements = new();
        List<int> operationIds = new();
        List<string> operationNames = new();
        if(partsX !=null)
        {
            GetOperationIdsAndNames(partsX, screen, operationIds, operationNames);
        }
        if(partsY!=null)
        {
            GetOperationIdsAndNames(partsY, screen, operationIds, operationNames);
        }
        
        // A name is only ever added together with an id, so filtering happens only when at least
        // one operation resolved; otherwise the list stays empty.
        if (operationIds.Count > 0 || operationNames.Count > 0)
        {
            if (screen != null)
            {
                wellMeasurements = screen.Results.Where(s => operationIds.Contains(s.OperationId)).ToList();
            }
            
        }

        return wellMeasurements;

    }

    /// <summary>
    /// Get Results from the previous evaluate step
    /// </summary>
    /// <param name="calculationId"> entity calculation id of the associated evaluate step</param>
    /// <returns>raw results from the pyreader API endpoint for the calculation step</returns>
    public async Task<dynamic?> GetPreviousCalculationResponse(Guid calculationId, HttpClient httpClient)
    {
        if (CalculationData != null && CalculationData.ScreenDto != null)
        {
            var calculation = GetEvaluationSequence(calculationId);
            // The earlier step runs through a new evaluator that shares this configuration,
            // mapper, screen and HttpClient.
            var evaluatorInstance = EvaluationFactory.EvaluatorInstance(_configuration, _mapper, calculation, CalculationData.ScreenDto, httpClient);
            Enum.TryParse(calculation?.Type.Value.ToString().ToLower(), true, out CalculationType calculationType);
            var previousResult = await evaluatorInstance.ExecuteAsync();
            // Only a DataSet result yields data; any other result type gives null.
            if (previousResult is DataSet dataSet)
                return dataSet.Data;
        }
        return null;
    }
    
    public List<DataElement> GetBlankInputData(List<DataElement> dataElements, SampleType sampleType)
    {
        // Prefixes follow the Prefix-plus-index form of Identifier, e.g. "B3" is kept for BLANK.
        var samplePrefix = sampleType switch
        {
            SampleType.BLANK => "B",
            SampleType.STANDARD => "S",
            _ => string.Empty
        };

        // For any other sample type the prefix is empty, and StartsWith("") is true for every
        // string, so all elements are returned.
        var blankInputData = dataElements.Where(de => de.Identifier.StartsWith(samplePrefix)).ToList();
        return blankInputData;

    }
    public static ErrorDetails? ErrorFromPyReader(dynamic responseObject)
    {
        // The id property is found by reflection, ignoring case. A string value is parsed into a
        // Guid, and new Guid throws on text that is not a valid Guid; any non-string value gives
        // Guid.Empty. Error is cast at run time from the dynamic object.
        return new ErrorDetails
        {
            Id = responseObject.GetType().GetProperty("id", System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.GetValue(responseObject) is string id ? new Guid(id) : Guid.Empty,
            Error = (Error)responseObject.Error
        };
    }
    /// <summary>
    /// The Id is always Guid.Empty. An empty message gives the generic INVALID_DATA error, and any
    /// other message is passed through under INVALID_EXCEPTION.
    /// </summary>
    public static ErrorDetails? ErrorFromApi(string exceptionMessage = "")
    {
        var ErroDetail = new ErrorDetails
        {
            Id = Guid.Empty
        };
        if (string.IsNullOrEmpty(exceptionMessage))
        {
            ErroDetail.Error = new Error
            {
                Code = ValidationErrorMessage.INVALID_DATA,
                Message = "invalid input data.",
            };
        }
        else
        {
            ErroDetail.Error = new Error
            {
                Code = ValidationErrorMessage.INVALID_EXCEPTION,
                Message = exceptionMessage,
            };
        }
        return ErroDetail;
    }

    //fetch measure attributes and return specific atributes for each operation
    private (OperationDto? op, double? pathLength) GetOperationAttributes(int operationId)
    {
        // Looks the operation up by id, taking the first match in the flattened measurement list;
        // op is null when the id is unknown or the protocol chain is missing.
        var op = CalculationData?.ScreenDto?.Protocol?.MeasurementSequenceDtos.Value
            .GetFlattenedMeasurements()
            .Find(e => e.Id.Value == operationId);

        if (op?.Attributes.Value is AbsorbanceMonochromatorDto abs)
        {
            // The path length is returned only when the correction flag is exactly true; otherwise
            // null is returned, and GetDataElementMeasurements passes that null on to
            // GetCorrectedMeasurementResult.
            return (op, abs?.PathLengthCorrectionEnabled.Value == true ? abs?.PathLength.Value : null);
        }
        return (op, null);

    }
}
