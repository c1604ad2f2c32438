/*
 * Builds a standard-curve fit request from measurement data or a previous calculation's data,
 * sends it over HTTP to a calculation service, and reshapes the reply into per-identifier tables.
 * ExecuteAsync takes the service route from the fit method. It then calls GetData to assemble
 * named data sets (input, blank and standard values) and two weighting flags, posts the payload,
 * and reads the reply as a linear-regression or 4PL/5PL response depending on the route. The
 * matching GetStandardCurveResponse overload maps the result and merges per-coordinate fit details
 * back onto the input elements. Failures come back from ExecuteAsync as error objects rather than
 * exceptions.
 */
using AutoMapper;
using BRITELIX.Entities.Dtos.PyReaderResponses;
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;
using BRITELIX.Entities.Dtos.Calculations;
using Microsoft.Extensions.Configuration;
using BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Extensions;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos.PyReaderResponses.Cubic4PL5PL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace BRITELIX.BusinessLogic.CalculationEvaluators
{
    /// <summary>
    /// Evaluator for one standard-curve calculation; all its inputs are supplied at construction
    /// and ExecuteAsync is the entry point.
    /// </summary>
    public class StandardCurveEvaluator : AbstractEvaluator
    {
        /// <summary>
        /// The calculation settings (fit method, weighting, X data source and channel), read by
        /// both ExecuteAsync and GetData.
        /// </summary>
        StandardCurveDto standardCurveDto;
        /// <summary>
        /// Sample-type prefixes; only "B" (blank) and "S" (standard) produce extra data sets, and
        /// other entries are ignored.
        /// </summary>
        List<string> prefixList;
        /// <summary>
        /// Shared client, used both to fetch a previous calculation's result and to post the fit
        /// request.
        /// </summary>
        HttpClient httpClient;
        /// <summary>
        /// Names that label each data set in the request, plus the route value that selects the
        /// linear-regression response type; all are set once in the constructor.
        /// </summary>
        private readonly string _input_data, _blank_values, _standard_values, _methodName;

        public StandardCurveEvaluator(IConfiguration configuration,
            IMapper mapper,
            StandardCurveDto standardCurveDto, List<string> prefixList,
            HttpClient httpClient
            ) : base(configuration, mapper)
        {
            this.standardCurveDto = standardCurveDto;
            this.prefixList = prefixList;
            this.httpClient = httpClient;
            _input_data = "input_data";
            _blank_values = "blank_values";
            _standard_values = "standard_values";
            _methodName = "linear_regression";
        }

        public override async Task<object> ExecuteAsync()
        {
            string? route = string.Empty, endpoint = string.Empty;
            object? inputData = null;
            try
            {
                // The fit method's text must match a PyReaderEndPoint member name; if it doesn't,
                // no request is sent and an empty API error is returned.
                if (Enum.TryParse<PyReaderEndPoint>(standardCurveDto?.FitMethod.Value.ToString(), out var PyReaderEndPoint))
                {
                    // The member's attribute value is the route, and the endpoint appends it
                    // lowercased to the base address, e.g. a route of linear_regression gives
                    // CalculationApiAddress + "linear_regression".
                    route = PyReaderEndPoint.ToEnumMemberAttrValue();
                    endpoint = CalculationApiAddress + route?.ToLower();
                    var (payload, inputDataObj) = await GetData(standardCurveDto, prefixList, httpClient);
                    inputData = inputDataObj;
                    // GetData leaves the payload as bare as it was constructed when it built no
                    // data set, so this check skips the HTTP call in that case.
                    if (payload.Method != null && payload.Params != null)
                    {
                        // The route is compared as returned, not lowercased, so it matches only
                        // when the attribute value is exactly "linear_regression"; every other fit
                        // method is read as a 4PL/5PL response.
                        if (route == _methodName)
                        {
                            var response = await GetAnalyticResponse<LinearRegressionResponseFromPyReader>(payload, endpoint, httpClient);
                            // An error reported by the service takes priority over any result in
                            // the same reply.
                            if (response != null && response.Error != null)
                            {
                                return ErrorFromPyReader(response);
                            }
                            // inputData is cast to List<DataElement>; a previous result of another
                            // shape becomes null, which leaves the input tables null.
                            return GetStandardCurveResponse(response?.result, inputData as List<DataElement>);
                        }

                        var res = await GetAnalyticResponse<Cubic4PL5PLResponseFromPyReader>(payload, endpoint, httpClient);
                        if (res != null && res.Error != null)
                        {
                            return ErrorFromPyReader(res);
                        }
                        return GetStandardCurveResponse(res?.result, inputData as List<DataElement>);
                    }
                    route = null;
                    endpoint = null;
                    inputData = null;
                }
                // Reached when the fit method does not parse, or when the payload lacks a method
                // or parameters.
                return ErrorFromApi("");
            }
            catch (Exception ex)
            {
                // Any exception, including the one GetData rethrows, becomes an API error carrying
                // only its message.
                return ErrorFromApi(ex.Message.ToString());
            }
        }
        /// <summary>
        /// Assembles the request payload and also returns the raw X data, so the response can be
        /// matched back to it; data sets are added in the order input first, then blank or standard
        /// values in prefix order.
        /// </summary>
        public async Task<(RequestPayload payload, object inputData)> GetData(StandardCurveDto standardCurveDto, List<string> prefixdata, HttpClient httpClient)
        {
            try
            {
                // WEIGHTED_RELATIVE_ZERO_FORCED sets both flags, WEIGHTED_RELATIVE sets only the
                // weighted flag, UNWEIGHTED_ZERO_FORCED sets only forcedToZero, and any other
                // value sets neither.
                var weighting = standardCurveDto?.Weighting.Value.ToString();
                var isWeightedByInverseSquareOfMean = weighting == Weighting.WEIGHTED_RELATIVE.ToString() ||
                                                    weighting == Weighting.WEIGHTED_RELATIVE_ZERO_FORCED.ToString();
                var isForcedToZero = weighting == Weighting.UNWEIGHTED_ZERO_FORCED.ToString() ||
                                           weighting == Weighting.WEIGHTED_RELATIVE_ZERO_FORCED.ToString();

                var operationX = ParseDataSource(standardCurveDto?.OperationX.Value);
                RequestPayload payload = new RequestPayload();
                object? inputData = null;
                List<DataSet> dataSets = new List<DataSet>();

                if (operationX != null)
                {
                    // A source type other than these two leaves inputData null, so no input data
                    // set is added.
                    switch (operationX.Type)
                    {
                        case (CalculationDataSource.PREVIOUS_RESULT):
                            {
                                // A previous-result source without a calculation id also leaves
                                // inputData null.
                                if (operationX.CalculationId != null)
                                {
                                    inputData = await GetPreviousCalculationResponse(Guid.Parse(operationX.CalculationId), httpClient);
                                }
                                break;
                            }
                        case (CalculationDataSource.MEASUREMENT):
                            {
                                inputData = GetDataElementMeasurements(operationX.OperationId, standardCurveDto?.ChannelX.Value);
                                break;
                            }
                    }

                    // Excluded elements are dropped; if the data is not a List<DataElement>, the
                    // input set is still sent, but empty.
                    if (inputData != null)
                    {
                        List<DataElement>? operationXList = inputData as List<DataElement>;
                        List<DataElement>? previousCalculationResults = inputData is List<DataElement>
                            ? operationXList.Where(e => !e.isExcluded).ToList() : null;
                        DataSet standardCurveInputSet = new DataSet(_input_data, previousCalculationResults ?? new List<DataElement>());
                        dataSets.Add(standardCurveInputSet);
                    }
                }

                // With a nonzero operation id, blank and standard values are read again from that
                // operation's measurements on the same channel, filtered by sample type.
                if (operationX != null && operationX.OperationId != 0)
                {
                    if (prefixdata != null)
                    {
                        foreach (var item in prefixdata)
                        {
                            // A prefix listed twice adds its data set twice.
                            if (item == "B" || item == "S")
                            {
                                string controlWellType;
                                if (item == "B")
                                {
                                    controlWellType = SampleType.BLANK.ToString().ToUpper();
                                    dynamic? inputControlWellElements = GetDataElementMeasurements(operationX.OperationId, standardCurveDto?.ChannelX.Value, controlWellType).Where(e => !e.isExcluded).ToList();
                                    DataSet controlWellDataSet = new DataSet(_blank_values, inputControlWellElements);
                                    dataSets.Add(controlWellDataSet);
                                }
                                else
                                {
                                    controlWellType = SampleType.STANDARD.ToString().ToUpper();
                                    dynamic? inputControlWellElement = GetDataElementMeasurements(operationX.OperationId, standardCurveDto?.ChannelX.Value, controlWellType).Where(e => !e.isExcluded).ToList();
                                    DataSet controlWellDataSet = new DataSet(_standard_values, inputControlWellElement);
                                    dataSets.Add(controlWellDataSet);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no source or a zero operation id, blank and standard values are picked
                    // out of the previous results by sample type; without usable previous results
                    // they come from an empty list.
                    List<DataElement>? operationXList = inputData as List<DataElement>;
                    List<DataElement>? previousCalculationResults = (inputData is List<DataElement>
                                ? operationXList.Where(e => !e.isExcluded).ToList() : null) ?? new List<DataElement>();
                    if (prefixdata != null)
                    {
                        foreach (var item in prefixdata)
                        {
                            if (item == "B" || item == "S")
                            {
                                if (item == "B")
                                {
                                    dynamic? inputControlWellElements = GetBlankInputData(previousCalculationResults, SampleType.BLANK);
                                    DataSet controlWellDataSet = new DataSet(_blank_values, inputControlWellElements);
                                    dataSets.Add(controlWellDataSet);
                                }
                                else
                                {
                                    dynamic? inputControlWellElement = GetBlankInputData(previousCalculationResults, SampleType.STANDARD);
                                    DataSet controlWellDataSet = new DataSet(_standard_values, inputControlWellElement);
                                    dataSets.Add(controlWellDataSet);
                                }
                            }
                        }
                    }
                }

                // Without any data set the payload stays as constructed at the start, which
                // ExecuteAsync treats as nothing to send.
                if (dataSets.Count > 0)
                {
                    var requestParams = new RequestParams(
                        string.Empty,
                        dataSets,
                        null,
                        weighted: isWeightedByInverseSquareOfMean,
                        forcedToZero: isForcedToZero
                    );
                    // Each request gets a new id, and the method name is the fit method
                    // lowercased.
                    payload = new RequestPayload
                    {
                        Id = Guid.NewGuid(),
                        Method = standardCurveDto?.FitMethod.Value.ToString().ToLower(),
                        Params = requestParams
                    };
                }
                return (payload, inputData);
            }
            catch (Exception ex)
            {
                // Only the message is carried on; ExecuteAsync turns it into an API error.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Maps the linear-regression result and rebuilds the input as one table per identifier,
        /// overlaying fit details on each point whose identifier and coordinate appear in
        /// Additional_Table_Details.
        /// </summary>
        private ResponseLinearRegressionResult GetStandardCurveResponse(LinearRegressionResult result, List<DataElement> inputData)
        {
            var response = _mapper.Map<ResponseLinearRegressionResult>(result);
            // Flattens each detail to one entry per coordinate and keeps the coordinate's position
            // so the parallel value arrays can be indexed; e.g. a detail for S1 with coordinates
            // [A1, A2] yields keys (S1, A1)→0 and (S1, A2)→1. A repeated pair makes ToDictionary
            // throw, which ExecuteAsync reports as an API error.
            var detailLookup = result?.Additional_Table_Details?
            .SelectMany(detail => detail.coordinates.Select((coordinate, index) => (detail, coordinate, index)))
            .ToDictionary(x => (x.detail.identifier, x.coordinate), x => x);

            response.inputDataTable = inputData?.GroupBy(e => e.Identifier)
                            .Select(group => new StandardCurveDataElement
                            {
                                identifier = group.Key,
                                dataPoints = group
                                .Select(e =>
                                {
                                    // Each point starts from the element's own first X and Y
                                    // values, which stay in place when no detail matches.
                                    var point = new DataPoint
                                    {
                                        identifier = e.Identifier,
                                        isExcluded = e.isExcluded,
                                        wellMeasurementIds = e.WellMeasurementIds,
                                        coordinates = e.Coordinates,
                                        xValue = e.X.FirstOrDefault(),
                                        yValue = e.Y.FirstOrDefault()
                                    };

                                    if (detailLookup?.TryGetValue((group.Key, e.Coordinates), out var match) == true)
                                    {
                                        // x and curve_y fall back to their first entry when the
                                        // indexed one is null or past the end; y, x_predicted and
                                        // x_difference take their type's default instead. cv
                                        // belongs to the whole detail, so all points of one detail
                                        // share it.
                                        point.xValue = match.detail.x_values.ElementAtOrDefault(match.index) ?? match.detail.x_values.FirstOrDefault();
                                        point.yValue = match.detail.y_values.ElementAtOrDefault(match.index);
                                        point.xPredicted = match.detail.x_predicted.ElementAtOrDefault(match.index);
                                        point.xDifference = match.detail.x_difference.ElementAtOrDefault(match.index);
                                        point.curveY = match.detail.curve_y.ElementAtOrDefault(match.index) ?? match.detail.curve_y.FirstOrDefault();
                                        point.cv = match.detail.cv;
                                    }
                                    return point;
                                }).ToList()
                            }).ToList();

            // The standard table is the subset of input groups whose identifier starts with S in
            // either case, e.g. "S1" or "s2" but not "B1".
            response.standardDataTable = response.inputDataTable?.Where(d => d.identifier.StartsWith("S", StringComparison.OrdinalIgnoreCase)).ToList();


            return response;
        }

        /// <summary>
        /// Does the same merge as the linear overload, but reads the 4PL/5PL detail fields x and y
        /// and also adds corrected y values.
        /// </summary>
        private Cubic4PL5PLResponseResultToUI GetStandardCurveResponse(Cubic4PL5PLResponseResult result, List<DataElement> inputData)
        {
            var response = _mapper.Map<Cubic4PL5PLResponseResultToUI>(result);
            var detailLookup = result?.Additional_Table_Details?
            .SelectMany(detail => detail.coordinates.Select((coordinate, index) => (detail, coordinate, index)))
            .ToDictionary(x => (x.detail.identifier, x.coordinate), x => x);

            response.inputDataTable = inputData?.GroupBy(e => e.Identifier)
                            .Select(group => new StandardCurveDataElement
                            {
                                identifier = group.Key,
                                dataPoints = group
                                .Select(e =>
                                {
                                    var point = new DataPoint
                                    {
                                        identifier = e.Identifier,
                                        isExcluded = e.isExcluded,
                                        wellMeasurementIds = e.WellMeasurementIds,
                                        coordinates = e.Coordinates,
                                        xValue = e.X.FirstOrDefault(),
                                        yValue = e.Y.FirstOrDefault()
                                    };

                                    if (detailLookup?.TryGetValue((group.Key, e.Coordinates), out var match) == true)
                                    {
                                        point.xValue = match.detail.x.ElementAtOrDefault(match.index) ?? match.detail.x.FirstOrDefault();
                                        point.yValue = match.detail.y.ElementAtOrDefault(match.index);
                                        point.xPredicted = match.detail.x_predicted.ElementAtOrDefault(match.index);
                                        point.xDifference = match.detail.x_difference.ElementAtOrDefault(match.index);
                                        point.yCorrected = match.detail.y_corrected.ElementAtOrDefault(match.index);
                                        // The mean covers every non-null corrected value of the
                                        // whole detail, not just this point, so it repeats across
                                        // that detail's points; e.g. [1.0, null, 3.0] passes [1.0,
                                        // 3.0] to StatisticFunctions.Mean. An empty or missing
                                        // list gives 0.
                                        point.yCorrectedMean = match.detail.y_corrected?.Any() == true ? StatisticFunctions.Mean(match.detail.y_corrected.OfType<double>().ToList()) : 0;
                                        point.curveY = match.detail.curve_y.ElementAtOrDefault(match.index) ?? match.detail.curve_y.FirstOrDefault();
                                        point.cv = match.detail.cv;
                                    }
                                    return point;
                                }).ToList()
                            }).ToList();

            // Uses the same case-insensitive S-prefix filter as the linear overload.
            response.standardDataTable = response.inputDataTable?.Where(d => d.identifier.StartsWith("S", StringComparison.OrdinalIgnoreCase)).ToList();

            return response;
        }
    }
}
