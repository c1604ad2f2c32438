/*
 * Runs a blank-correction calculation: it gathers input data, sends it to the calculation service
 * and turns the reply into a result. ExecuteAsync calls GetData, which reads the X source from the
 * stored BlankCorrectionDto. GetData fetches either measurements or a previous calculation's
 * output, then takes blank values from the same source and packs both into a RequestPayload.
 * ExecuteAsync posts that payload to the blank_correction endpoint and parses the reply together
 * with the X data. Failures come back through ErrorFromApi or ErrorFromPyReader instead of being
 * thrown.
 */
using AutoMapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;
using BRITELIX.Entities.Dtos.PyReaderResponses;
using BRITELIX.Entities.Dtos.PyReaderResponses.BasicBlank;
using BRITELIX.Entities.EnumTypes;
using System.Net.Http.Headers;

namespace BRITELIX.BusinessLogic.CalculationEvaluators
{
    public class BlankArithmeticEvaluator : AbstractEvaluator
    {
        private BlankCorrectionDto _blankCorrectionDto;
        private HttpClient _httpClient;
        private readonly string _input_data;
        private readonly string _blank_values;
        private readonly string _blankCorrectionEndpoint;
        public BlankArithmeticEvaluator(IConfiguration configuration, IMapper mapper, BlankCorrectionDto blankArithmeticDto, HttpClient httpClient)
            : base(configuration, mapper)
        {
            _blankCorrectionDto = blankArithmeticDto;
            _httpClient = httpClient;

            // These are fixed names: the two dataset keys used in the payload, and the endpoint
            // name, which is both the URL suffix and the request Method.
            _input_data = "input_data";
            _blank_values = "blank_values";
            _blankCorrectionEndpoint = "blank_correction";
        }

        /// <summary>
        /// Executes the blank correction calculation and returns the result.
        /// </summary>
        public override async Task<object> ExecuteAsync()
        {
            try
            {
                string url = CalculationApiAddress + _blankCorrectionEndpoint;

                (RequestPayload request, object xData) = await GetData();

                // GetData sets Method and Params only when it collected at least one dataset, so
                // both unset means no X or blank data was found and nothing is sent.
                if (request.Method == null && request.Params == null)
                {
                    return ErrorFromApi("");
                }
                var response = await GetAnalyticResponse<Basic_BlankArithmeticResponseFromPyReader>(request, url, _httpClient);

                if (response != null && response.Error != null)
                {
                    return ErrorFromPyReader(response);
                }

                // The X data from GetData goes to the parser with the reply; the as cast yields
                // null when it is not a List<DataElement>.
                return GetParseResponseResult(response, (xData as List<DataElement>));
                
            }
            catch (Exception e)
            {
                return ErrorFromApi(e.Message.ToString());
            }
        }
        /// <summary>
        /// Returns the payload together with the X data elements; the payload fields stay
        /// unassigned when neither X nor blank data was found.
        /// </summary>
        private async Task<(RequestPayload, object)> GetData()
        {
            RequestPayload requestPayload = new RequestPayload();
            List<DataSet> input_datasets = new List<DataSet>();
            // These are dynamic so they can hold either a measurement list or a previous
            // calculation response; the DataSet constructor overload is then chosen at run time.
            dynamic xData_dataElements = null;
            dynamic yData_dataElements = null;

            try
            {
                OperationMetadata operationX = null;

                if (_blankCorrectionDto != null)
                {
                    operationX = ParseDataSource(_blankCorrectionDto?.OperationX.Value);

                    if (operationX != null)
                    {
                        if (operationX.Type == CalculationDataSource.MEASUREMENT)
                        {
                            //Get X Data Element
                            if (operationX != null)
                            {
                                xData_dataElements = GetDataElementMeasurements(operationX.OperationId, _blankCorrectionDto?.channelX.Value);
                            }
                        }
                        else if (operationX.Type == CalculationDataSource.PREVIOUS_RESULT)
                        {

                            if (operationX?.CalculationId != null)
                            {
                                // Guid.Parse throws on a malformed id; that exception is caught
                                // below and reaches ExecuteAsync as an error result.
                                xData_dataElements = await GetPreviousCalculationResponse(Guid.Parse(operationX.CalculationId), _httpClient);
                            }

                        }
                    }
                }

                //Select Y Data
                if (operationX?.OperationId != null && operationX?.OperationId != 0)
                {
                    // Blank values come from the same operation and channel as X, filtered to
                    // BLANK samples; this path runs whenever a non-zero operation id exists,
                    // whatever operationX.Type is.
                    yData_dataElements = GetDataElementMeasurements(operationX.OperationId, _blankCorrectionDto?.channelX.Value, SampleType.BLANK.ToString());
                }
                else
                {
                    if (operationX?.CalculationId != null && ! string.IsNullOrEmpty(operationX.CalculationId))
                    {
                         if(xData_dataElements != null)
                        {
                            // For a previous-result source, blanks are taken from the X data
                            // itself; an X that is not a list is replaced by an empty list.
                            yData_dataElements = GetBlankInputData(xData_dataElements as List<DataElement> ?? new List<DataElement>(), SampleType.BLANK);
                        }

                    }
                }

                //Assemble Full Payload Start
                if (xData_dataElements != null)
                {
                    // Each dataset is added only when its data exists, so a payload can carry X
                    // without blanks or blanks without X.
                    DataSet _xData_dataset = new DataSet(_input_data, xData_dataElements);
                    input_datasets.Add(_xData_dataset);
                }
             
                if (yData_dataElements != null)
                {
                    DataSet _yData_dataset = new DataSet(_blank_values, yData_dataElements);
                    input_datasets.Add(_yData_dataset);
                }

                //Assemble Payload REQUEST
                if (input_datasets.Count > 0)
                {
                    RequestParams _params = new RequestParams("", input_datasets, null, false, false);
                    requestPayload.Id = Guid.NewGuid();
                    requestPayload.Method = _blankCorrectionEndpoint;
                    requestPayload.Params = _params;
                }

                operationX = null;

            }
            catch (Exception ex)
            {
                // The exception is rethrown as a plain Exception with the same message, which
                // ExecuteAsync catches and reports as an error result.
                throw new Exception(ex.Message);
            }

            return (requestPayload, xData_dataElements);
        }
    }
}
