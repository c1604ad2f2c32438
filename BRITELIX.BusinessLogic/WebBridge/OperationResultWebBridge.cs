/*
 * Maps measurement DTOs to entities, passes them to the operation result repository to be saved,
 * and maps fetched well measurements back to DTOs. Saving well results also needs each screen's
 * list of measurement sequences. These lists are cached by screen id in the shared
 * SharedConnectionState, so only screens not yet cached are loaded from the repository and
 * converted through ProtocolMapper. Empty input returns false without calling the repository.
 */
using AutoMapper;
using ErrorOr;
using BRITELIX.BusinessLogic.Mapper;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Utilities.WebSocketClient;

namespace BRITELIX.BusinessLogic.WebBridge
{
    public class OperationResultWebBridge : IOperationResultWebBridge
    {
        private readonly IOperationResultRepository _operationResultRepository;
        private readonly IMapper _mapper;
        private readonly SharedConnectionState _sharedConnectionState;

        public OperationResultWebBridge(
            IOperationResultRepository operationRestulRepository,
            IMapper mapper,
            SharedConnectionState sharedConnectionState)
        {
            _operationResultRepository = operationRestulRepository;
            _mapper = mapper;
            _sharedConnectionState = sharedConnectionState;
        }

        public async Task<ErrorOr<bool>> SavePlateResult(PlateMeasurementDto resultsDto, CancellationToken cancellationToken)
        {
            // Starts as false, so a null DTO returns false instead of an error and the repository
            // is never called.
            ErrorOr<bool> operationResult = false;

            if (resultsDto != null)
            {
                var operationResults =  _mapper.Map<OperationResults>(resultsDto);
                operationResult = await _operationResultRepository.SavePlateResult(operationResults, cancellationToken);
            }
            
            return operationResult;
        }

        public async Task<ErrorOr<bool>> SaveWellResult(List<OperationResultDto> operationResultDto, CancellationToken cancellationToken)
        {
            ErrorOr<bool> operationResult = false;

            if (operationResultDto.Count != 0)
            {
                var operationResults = _mapper.Map<List<WellMeasurement>>(operationResultDto);
                // This query is deferred, so it runs again at the dictionary step after the cache
                // has been filled. Duplicate screen ids collapse: results for screens 3, 3 and 7
                // give 3 and 7.
                var allScreenIds     = operationResults.Select(x => x.ScreenId).Distinct();

                // If screen 3 is already cached, only screen 7 is fetched.
                var missingScreenIds = allScreenIds.Where(id => !_sharedConnectionState.OperationsByScreenId.ContainsKey(id)).ToList();
                if (missingScreenIds.Any())
                {
                    var fetchScreenData = await _operationResultRepository.FetchScreenDataAsync(missingScreenIds, cancellationToken);
                    if (fetchScreenData.IsError)
                    {
                        return fetchScreenData.Errors;
                    }

                    foreach (var screen in fetchScreenData.Value)
                    {
                        // A screen with no protocol gets an empty list, and that empty list is
                        // cached too, so the screen is not fetched again on later calls.
                        var measurementSequences = screen.Protocol == null
                            ? new List<OperationDto>()
                            : ProtocolMapper.MapFromEntityToDto(_mapper, screen.Protocol).Value.MeasurementSequenceDtos.Value 
                            ?? new List<OperationDto>();

                        _sharedConnectionState.OperationsByScreenId[screen.Id] = measurementSequences;
                    }
                }

                // Screen ids the fetch did not return get an empty list here, so every id in the
                // results has an entry when the repository saves them.
                var allMeasurementSequences = allScreenIds.ToDictionary(id => id, id => _sharedConnectionState.OperationsByScreenId.TryGetValue(id, out var sequences) ? sequences : new List<OperationDto>());
                operationResult = await _operationResultRepository.SaveWellResult(operationResults, allMeasurementSequences, cancellationToken);
            }
            
            return operationResult;
        }

        public async Task<ErrorOr<List<WellMeasurementDto>>> FetchMultipleMeasurement(int screenId, List<int> operationIds, int? iteration, CancellationToken cancellationToken)
        {
            var measurementResults = await _operationResultRepository.FetchMultipleMeasurement(screenId, operationIds, iteration, cancellationToken);
            
            if(measurementResults.IsError)
            {
                return measurementResults.Errors;
            }

            // Repository errors are passed through unchanged; otherwise the entities are mapped
            // into a new list.
            return _mapper.Map<List<WellMeasurementDto>>(measurementResults.Value).ToList();
        }
    }
}
