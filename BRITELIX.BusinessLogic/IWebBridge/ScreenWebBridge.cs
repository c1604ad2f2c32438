/*
 * Connects callers to screen storage and related services. It maps screen DTOs to entities with
 * AutoMapper, passes them to the screen and operation-result repositories, and fills fetched
 * screens with their protocol from the protocol bridge. The logged-in user id is read once when
 * the instance is built and is stamped on every newly saved screen. AbortScreen,
 * ReConfigureCalculations and Evaluate all call FetchScreen, so they share its protocol loading
 * and its not-found outcome. Evaluation gets an evaluator from EvaluationFactory and, when the
 * result is an ErrorDetails, passes its error through PyReaderErrorHandler.
 */
using AutoMapper;
using ErrorOr;
using Macross.Json.Extensions;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using BRITELIX.BusinessLogic.CalculationEvaluators;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Pagination;
using BRITELIX.Entities.Dtos.PyReaderResponses;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Extensions;
using BRITELIX.Entities.Interfaces;
using Serilog;
using System.Threading;


namespace BRITELIX.BusinessLogic.IWebBridge
{
    public class ScreenWebBridge : IScreenWebBridge
    {
        private readonly IScreenRepository _screenRepository;
        private readonly IProtocolWebBridge _protocolWebBridge;
        private readonly ICalculationWebBridge _calculationWebBridge;
        private readonly IOperationResultRepository _operationResultRepository;
        private readonly IMapper _mapper;
        /// <summary>
        /// Used only to build evaluators in EvaluateCalculationAsync, together with the mapper and
        /// the HTTP client.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Holds the user id taken from the resolver at construction; it is an empty string when
        /// the resolver returns null.
        /// </summary>
        private readonly string _loggedInUserId;
        private readonly IUserResolverService _userResolverService;
        private readonly HttpClient _httpClient;
        private readonly IUserRepository _userRepository;

        public ScreenWebBridge(IScreenRepository screenRepository,
            IProtocolWebBridge protocolWebBridge,
            ICalculationWebBridge calculationWebBridge,
            IOperationResultRepository operationResultRepository,
            IMapper mapper,
            IConfiguration configuration,
            IUserResolverService userService,
            HttpClient httpClient,
            IUserRepository userRepository)
        {
            this._screenRepository = screenRepository;
            this._protocolWebBridge = protocolWebBridge;
            this._calculationWebBridge = calculationWebBridge;
            this._operationResultRepository = operationResultRepository;
            this._mapper = mapper;
            this._configuration = configuration;
            _userResolverService = userService;
            _loggedInUserId = _userResolverService.GetUserId() ?? string.Empty;
            this._httpClient = httpClient;
            this._userRepository = userRepository;
        }

        /// <summary>
        /// Resets the mapped entity's Id to 0 whatever the DTO carried, and overwrites CreatedBy
        /// with the current user before saving.
        /// </summary>
        public async Task<ErrorOr<ScreenDto>> SaveScreen(ScreenDto screenDto, CancellationToken cancellationToken)
        {
            var screen = _mapper.Map<Screen>(screenDto);
            screen.Id = 0;
            screen.CreatedBy = _loggedInUserId;
            var result = await _screenRepository.SaveScreen(screen, cancellationToken);
            if (result.IsError)
                return result.Errors;

            // Only the generated Id is copied back onto the caller's DTO, and that same DTO
            // instance is returned. Other values the repository may set are not reflected.
            screenDto.Id = result.Value.Id;

            return screenDto;
        }

        public async Task<ErrorOr<ScreenDto>> FetchScreen(int screenId, bool includeResults, CancellationToken cancellationToken)
        {
            var result = await _screenRepository.FetchScreen(screenId, includeResults, cancellationToken);
            
            if (result.IsError || result.Value == null)
                return result.Errors;

            var screenDto = _mapper.Map<ScreenDto>(result.Value);

            // The protocol is loaded only when the screen references one. The screen's own
            // ProtocolVersion is passed so the protocol matches the version the screen is bound
            // to.
            if (screenDto.ProtocolId != null)
            {
                var protocol = await _protocolWebBridge.GetProtocol(screenDto.ProtocolId.Value, null, cancellationToken, screenDto.ProtocolVersion);
                if (protocol.IsError)
                {
                    // Any protocol lookup error is reported as screen-not-found, and the protocol
                    // bridge's own errors are discarded.
                    return BRITELIX.Entities.Common.Errors.Errors.Common.NotFound(ValidationErrorMessage.SCREEN_NOTFOUND_CODE, ValidationErrorMessage.SCREEN_NOTFOUND);
                }
                screenDto.Protocol = protocol.Value;
            }

            return screenDto;
        }

        /// <summary>
        /// After the list is mapped, each kinetic operation's children are re-attached. Those
        /// children are read from the unmapped repository result and mapped into the matching DTO
        /// items' operations lists.
        /// </summary>
        public async Task<ErrorOr<PaginatedListDto<ScreenResultListDto>>> FetchScreenList(FetchListQuery filter, CancellationToken cancellationToken)
        {
            var result = await _screenRepository.FetchScreenList(filter, cancellationToken);
            if (result.IsError) return result.Errors;

            // Map generic paginated result to DTO-based paginated result
            ErrorOr<PaginatedListDto<ScreenResultListDto>> dtoResult = _mapper.Map<PaginatedListDto<ScreenResultListDto>>(result.Value);

            if (dtoResult.Value == null)
            {
                return BRITELIX.Entities.Common.Errors.Errors.Common.NotFound(ValidationErrorMessage.SCREEN_NOTFOUND_CODE, ValidationErrorMessage.SCREEN_NOTFOUND);
            }

            // Iterates the source entities rather than the DTOs, because the children are taken
            // from the entity operations.
            if (result.Value.resources != null)
            {
                foreach (var screenResult in result.Value.resources)
                {
                    if (screenResult != null && screenResult.MeasurementSequence != null && screenResult.MeasurementSequence.Any())
                    {
                        // Handle high-level operations (AbsNormCalculation or PcResNormCalculation)
                        foreach (var operation in screenResult.MeasurementSequence.Where(op => op.Type == OperationType.PLATE_KINETIC || op.Type == OperationType.WELL_KINETIC))
                        {
                            // Matching is done by operation Id across all DTO resources, not by
                            // list position. If two screens hold a kinetic item with Id 7, both
                            // DTOs receive the children of operation 7.
                            var matchingResultDtos = dtoResult.Value.resources?.Where(resultDto =>
                                resultDto != null && resultDto.MeasurementSequence != null &&
                                resultDto.MeasurementSequence.Any(pliDto =>
                                    (pliDto.Type == OperationType.PLATE_KINETIC || pliDto.Type == OperationType.WELL_KINETIC)
                                    && pliDto.Id == operation.Id));

                            if (matchingResultDtos != null)
                            {
                                foreach (var resultDto in matchingResultDtos)
                                {
                                    if (resultDto != null && operation != null && resultDto.MeasurementSequence != null && operation.Children != null)
                                    {
                                        // Find the corresponding DTO item and update its operations property with children DTOs
                                        foreach (var pliDto in resultDto.MeasurementSequence.Where(pliDto => pliDto.Type == operation.Type && pliDto.Id == operation.Id))
                                        {
                                            // Replaces whatever the list mapping put in operations
                                            // with freshly mapped children. With 3 children, the
                                            // list holds 3 items.
                                            pliDto.operations = operation.Children.Select(child => _mapper.Map<ProtocolListItemMeasurementDto>(child)).ToList();
                                        }
                                    }
                                }
                            }
                        }


                    }
                }
            }

            return dtoResult;
        }

        public async Task<ErrorOr<bool>> DeleteScreen(ScreenIdListDto screenIds, CancellationToken cancellationToken)
        {
            return await _screenRepository.DeleteScreen(screenIds, cancellationToken);
        }

        /// <summary>
        /// When the DTO, or its Name, Comments or CreatedBy, is null, the method returns a
        /// successful ErrorOr holding false rather than an error. Callers must check the value, not
        /// only IsError.
        /// </summary>
        public async Task<ErrorOr<bool>> UpdateScreen(ScreenDto updateScreenDto, CancellationToken cancellationToken)
        {
            if (updateScreenDto == null ||
                updateScreenDto.Name == null ||
                updateScreenDto.Comments == null ||
                updateScreenDto.CreatedBy == null)
            {
                return false;
            }

            var screen = _mapper.Map<Screen>(updateScreenDto);

            return await _screenRepository.UpdateScreen(screen, cancellationToken);
        }

        public async Task<ErrorOr<bool>> AbortScreen(int screenId, CancellationToken cancellationToken)
        {
            // Fetches without results, so any failure, including a failed protocol lookup, ends up
            // as screen-not-found.
            var screenDto = await FetchScreen(screenId, false, cancellationToken);

            if (screenDto.IsError || screenDto.Value == null)
            {
                return BRITELIX.Entities.Common.Errors.Errors.Common.NotFound(ValidationErrorMessage.SCREEN_NOTFOUND_CODE, ValidationErrorMessage.SCREEN_NOTFOUND); ;
            }

            screenDto.Value.ScreenState = ScreenState.CANCELLED;
            // The whole fetched DTO is mapped back and saved, so every mapped field is written
            // along with the new CANCELLED state.
            var screen = _mapper.Map<Screen>(screenDto.Value);

            return await _screenRepository.UpdateScreen(screen, cancellationToken);
        }

        public async Task<ErrorOr<ScreenDto>>
            ReConfigureCalculations(int screenId, ProtocolDto protocolDto, CancellationToken cancellationToken)
        {
            // A null calculation list makes Count==0 evaluate to false, so it passes this check
            // and becomes an empty list below. Only an explicitly empty list is rejected.
            if (protocolDto.Id.Value is null || protocolDto.Version.Value is null
                || protocolDto.EvaluationSequenceDtos.Value?.Count == 0)
            {
                return Errors.Common.Failure(ValidationErrorMessage.INTERNAL_SERVER_500_CODE, ValidationErrorMessage.INTERNAL_SERVER_500_ERROR);
            }

            Guid protocolId = protocolDto.Id.Value.Value;
            Guid protocolVersion = protocolDto.Version.Value.Value;
            List<CalculationDto> calculations = protocolDto.EvaluationSequenceDtos.Value ?? new List<CalculationDto>();

            // The number of screens that use this protocol version is passed to the protocol
            // bridge and also decides below whether this screen must be synced.
            int screenCount = (await _screenRepository.FindProtocolScreenCountAsync(protocolId, protocolVersion, cancellationToken)).Value;

            var optimizationResult = await _protocolWebBridge.ReConfigureCalculations(protocolId, protocolVersion, screenCount, calculations, cancellationToken);
            if (optimizationResult.IsError)
            {
                return optimizationResult.Errors;
            }
            // Returns whether the calculations changed, the id of the new protocol version, and a
            // map used to re-point this screen's calculation results.
            var (calculationsChanged, updatedProtocolVersionId, replicatedCalculationResultIdsMap) = optimizationResult.Value;

            // The screen is synced only when all three values signal a change and more than one
            // screen uses the version. With screenCount 3 and a change, it is synced; with
            // screenCount 1, the sync is skipped.
            if (calculationsChanged && updatedProtocolVersionId != null && replicatedCalculationResultIdsMap != null && screenCount > 1)
            {
                // When the sync reports false, the method returns a generic 500 failure instead of
                // the refetched screen.
                if (!(await _screenRepository.SyncScreenWithNewProtocolVersion(screenId, updatedProtocolVersionId.Value, replicatedCalculationResultIdsMap, cancellationToken)).Value)
                {
                    return Errors.Common.Failure(ValidationErrorMessage.INTERNAL_SERVER_500_CODE, ValidationErrorMessage.INTERNAL_SERVER_500_ERROR);
                }
            }

            // Refetches with results so the returned screen reflects the sync and the reconfigured
            // calculations.
            var screenResult = await FetchScreen(screenId, true, cancellationToken);
            if (screenResult.IsError || screenResult.Value == null)
            {
                return Errors.Common.Failure(ValidationErrorMessage.INTERNAL_SERVER_500_CODE, ValidationErrorMessage.INTERNAL_SERVER_500_ERROR);
            }

            return screenResult;
        }

        public async Task<ErrorOr<object>> Evaluate(int screenId, Guid calculationId, CancellationToken cancellationToken)
        {
            var screenResult = await FetchScreen(screenId, true, cancellationToken);
            if (screenResult.Value is not null)
            {
                // Finds the calculation by Id in the protocol attached by FetchScreen. A missing
                // protocol, missing sequence or unknown Id all lead to the not-found result below.
                var calculation = screenResult.Value.Protocol?.EvaluationSequenceDtos.Value?.Find(e => e.Id.Value == calculationId);
                if (calculation is not null)
                {
                    // The dynamic value is converted to ErrorOr<object> at run time when it is
                    // returned.
                    dynamic resultDynamic = await EvaluateCalculationAsync(screenResult.Value!, calculation!);
                    return resultDynamic;
                }
            }

            return Entities.Common.Errors.Errors.Common.NotFound(ValidationErrorMessage.SCREEN_NOTFOUND_CODE,
                $"{ValidationErrorMessage.SCREEN_NOTFOUND} - No calculation is found in the given protocol.");
        }
        
        public async Task<dynamic> EvaluateCalculationAsync(ScreenDto screen, CalculationDto calculation)
        {
            // The factory receives the calculation and the screen, together with configuration,
            // mapper and HTTP client, and returns the evaluator to run.
            var evaluator = EvaluationFactory.EvaluatorInstance(_configuration, _mapper, calculation, screen, _httpClient);
            // Wrapping with ErrorOrFactory.From produces a successful ErrorOr, so Value is the
            // evaluator's raw result.
            dynamic result = ErrorOrFactory.From(await evaluator.ExecuteAsync());
            var errorObj = result.Value as ErrorDetails;
            // An ErrorDetails result is turned into whatever PyReaderErrorHandler.Handle returns
            // for its Error; any other result is returned unchanged.
            var errorResult = errorObj is not null ? PyReaderErrorHandler.Handle(errorObj.Error) : result.Value!;
            return errorResult!;
        }

        /// <summary>
        /// Update exclusion flag of the given WellMeasurements
        /// </summary>
        public async Task<ErrorOr<bool>> UpdateWellMeasurementsExclusion(int screenId, bool isExcluded, List<int> wellMeasurementIds, CancellationToken cancellationToken)
        {
            // Only the well measurement ids and the flag reach this call; screenId is used
            // afterwards, solely to mark the screen.
            var isUpdated = await _operationResultRepository.UpdateWellMeasurementsExclusion(wellMeasurementIds, isExcluded, cancellationToken);
            // The screen is marked as modified only after the flags were actually changed.
            if (isUpdated.Value) // it means, exclusion flag has been updated
            {
                return await _screenRepository.MarkScreenAsModified(screenId, cancellationToken);
            }
            // A false value or an error from the flag update is returned as is, and the screen is
            // left unmarked.
            return isUpdated;
        }
    }
}
