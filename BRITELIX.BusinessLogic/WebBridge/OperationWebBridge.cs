/*
 * Turns operation DTOs into entities and saves, deletes or re-parents them through the operation
 * repository, then updates the owning protocol through the protocol repository. Each public method
 * follows the same ErrorOr chain: it calls a repository, returns that call's Errors at once on
 * failure, and goes on to mark the protocol as modified and refresh the cached protocol list. The
 * user id is read once at construction and written into audit fields, so an instance always stamps
 * the user of the scope that created it. Only SaveOperation builds a child operation tree, and
 * only for kinetic operation types.
 */
using AutoMapper;
using ErrorOr;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.BusinessLogic.Mapper;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Interfaces;

namespace BRITELIX.BusinessLogic.WebBridge
{
    public class OperationWebBridge : IOperationWebBridge
    {
        private readonly IOperationRepository _operationRepository;
        private readonly IMapper _mapper;
        /// <summary>
        /// Resolved once in the constructor and falls back to an empty string when the resolver
        /// returns null, so CreatedBy and LastModifiedBy are never set to null here.
        /// </summary>
        private readonly string _loggedInUserId;
        private readonly IUserResolverService _userResolverService;
        private readonly IProtocolRepository _protocolRepository;
        /// <summary>
        /// Cache key handed to UpdateCacheData after a successful change so the stored protocol
        /// list is rebuilt.
        /// </summary>
        private const string _protocolListCacheKey = "getallprotocols";

        public OperationWebBridge(
            IOperationRepository operationRepository,
            IMapper mapper,
            IUserResolverService userService,
            IProtocolRepository protocolRepository)
        {
            _operationRepository = operationRepository;
            _mapper = mapper;
            _userResolverService = userService;
            _loggedInUserId = _userResolverService.GetUserId() ?? string.Empty;
            _protocolRepository = protocolRepository;
        }

        /// <summary>
        /// Checks that the protocol exists at the OPERATIONS step before anything is written, then
        /// saves, marks the protocol version modified and maps the saved entity back to a DTO.
        /// </summary>
        public async Task<ErrorOr<OperationDto>> SaveOperation(OperationDto operationDto, Guid protocolId, CancellationToken cancellationToken)
        {
            if (operationDto is null)
            {
                return Errors.Common.Failure(code: ValidationErrorMessage.INVALID_DATA,
                                          description: ValidationErrorMessage.INVALID_DATA);
            }
            // Placeholder only; every branch below either assigns it or returns early.
            ErrorOr<OperationDto> operationResponseDto = default!;
            operationDto.CreatedBy = operationDto.LastModifiedBy = _loggedInUserId;
            Operation operation;

            // The `or` pattern binds inside `is`, so this reads as: children present AND type is
            // PLATE_KINETIC or WELL_KINETIC. A WELL_KINETIC DTO with no children goes to the else
            // branch.
            if (operationDto.Children.Value != null && operationDto.Children.Value.Count > 0
                && operationDto.Type.Value is OperationType.PLATE_KINETIC
                or OperationType.WELL_KINETIC)
            {
                // Attributes are mapped on their own and assigned after the main map, for both the
                // parent and each child.
                OperationAttributes measurementSequenceattribute = _mapper.Map<OperationAttributes>(operationDto.Attributes);
                operation = _mapper.Map<Operation>(operationDto);
                if (operation is not null)
                {
                    operation.Attributes = measurementSequenceattribute;
                    operation.Children = new List<Operation>();
                    foreach (var item in operationDto?.Children.Value!)
                    {
                        OperationAttributes buildingBlockAttributes = _mapper.Map<OperationAttributes>(item.Attributes);
                        // Resets Id and ParentId on the caller's child DTOs before mapping, so the
                        // caller's objects are changed as well.
                        item.Id = 0;
                        item.ParentId = 0;
                        var buildingBlockOperations = _mapper.Map<Operation>(item);
                        buildingBlockOperations.Attributes = buildingBlockAttributes;
                        // Children carry no protocol link; only the parent gets ProtocolId and
                        // ProtocolVersion below.
                        buildingBlockOperations.ProtocolId = null;
                        buildingBlockOperations.ProtocolVersion = null;
                        operation.Children.Add(buildingBlockOperations);
                    }
                }
            }
            else
            {
                operation = OperationMapper.MapFromDtoToEntity(_mapper, operationDto);
            }

            if (operation != null)
            {
                // A missing protocol returns its errors here, before the operation repository is
                // touched.
                var protocolOperationResponse = await _protocolRepository.GetProtocol(protocolId: protocolId, cancellationToken: cancellationToken, protocolStep: ProtocolStep.OPERATIONS);
                if (protocolOperationResponse.IsError)
                {
                    return protocolOperationResponse.Errors;
                }
                operation.CreatedAt = operation.LastModifiedAt = DateTime.UtcNow;
                operation.ProtocolId = protocolId;
                operation.ProtocolVersion = protocolOperationResponse.Value.Version;
                // Id is cleared again after mapping, so any id sent in the DTO is dropped.
                operation.Id = 0;
                var response = await _operationRepository.SaveOperation(operation, cancellationToken: cancellationToken);

                if (response.IsError)
                {
                    return response.Errors;
                }

                operation = response.Value;
                // Uses the version read above, so the version the operation was attached to is the
                // one flagged.
                await _protocolRepository.MarkProtocolAsModified(protocolId, version: protocolOperationResponse.Value.Version, true, cancellationToken: cancellationToken);

                var operationWithAttributes = OperationMapper.MapFromEntityToDto(_mapper, operation);
                if (operationWithAttributes != null)
                {
                    _protocolRepository.UpdateCacheData(_protocolListCacheKey, cancellationToken);
                    operationResponseDto = operationWithAttributes;
                }
                else
                {
                    // Reached when the saved entity cannot be mapped back. The data is already
                    // stored and the protocol flagged, but the cache is not refreshed.
                    operationResponseDto = Errors.Common.Failure(ValidationErrorMessage.OPERATION_MAPPER_ISSUE_CODE, ValidationErrorMessage.OPERATION_MAPPER_ISSUE);
                }
            }
            else
            {
                operationResponseDto = Errors.Common.Failure(ValidationErrorMessage.INVALID_DATA,
                                           ValidationErrorMessage.INVALID_DATA);
            }
            return operationResponseDto;
        }

        /// <summary>
        /// Fetches the operation first, so an unknown id returns the fetch error and nothing is
        /// deleted. The returned bool is the result of MarkProtocolAsModified, not of the delete
        /// itself.
        /// </summary>
        public async Task<ErrorOr<bool>> DeleteOperation(int operationId, Guid protocolId, CancellationToken cancellationToken)
        {
            ErrorOr<bool> isOperationDeleted = false;
            var operationResponse = await _operationRepository.FetchOperation(operationId, cancellationToken);
            if (operationResponse.IsError)
            {
                return operationResponse.Errors;
            }
            isOperationDeleted = await _operationRepository.DeleteOperation(operationResponse.Value, cancellationToken);
            if (isOperationDeleted.IsError)
            {
                return isOperationDeleted;
            }
            // Passes a null version, unlike SaveOperation, which passes the protocol's version.
            isOperationDeleted = await _protocolRepository.MarkProtocolAsModified(protocolId, null, true, cancellationToken);
            if (isOperationDeleted.IsError)
            {
                return isOperationDeleted;
            }
            // The cache is refreshed only when marking the protocol returned true.
            if (isOperationDeleted.Value)
            {
                _protocolRepository.UpdateCacheData(_protocolListCacheKey, cancellationToken);
            }
            return isOperationDeleted;
        }

        /// <summary>
        /// Re-parents an operation and/or moves it between protocols. At least one of protocolId or
        /// parentOperationId must be given.
        /// </summary>
        public async Task<ErrorOr<bool>> UpdateAssociation(int operationId, int? parentOperationId, Guid? protocolId, CancellationToken cancellationToken)
        {
            if (protocolId == null && parentOperationId == null)
            {
                return Errors.Common.Failure(ValidationErrorMessage.INVALID_DATA,
                                          ValidationErrorMessage.INVALID_DATA);
            }
            var operation = await _operationRepository.FetchOperation(operationId, cancellationToken);
            if (operation.IsError)
            {
                return operation.Errors;
            }
            Guid? protocolVersion = null;

            ErrorOr<bool> response = default!;

            // Captured before ProtocolId is overwritten, so the old protocol is preferred.
            // Example: the operation belongs to protocol A, protocolId is null and
            // parentOperationId is 5. The operation leaves A, and A is still marked modified
            // below.
            var updateProtocolId = operation.Value.ProtocolId ?? protocolId;
            if (protocolId != null)
            {
                var protocol = await _protocolRepository.GetProtocol(protocolId: protocolId.Value, getParallelDescriptions: true, cancellationToken: cancellationToken);
                if (protocol.IsError)
                {
                    return protocol.Errors;
                }
                // Version stays null when no protocol is given, so the operation's ProtocolVersion
                // is cleared too.
                protocolVersion = protocol.Value?.Version;
            }
            operation.Value.LastModifiedAt = DateTime.UtcNow;
            operation.Value.LastModifiedBy = _loggedInUserId;
            operation.Value.ParentId = parentOperationId;
            // Assigned even when null, which detaches the operation from any protocol.
            operation.Value.ProtocolId = protocolId;
            operation.Value.ProtocolVersion = protocolVersion;
            response = false;
            response = await _operationRepository.UpdateAssociation(operation.Value, cancellationToken);
            if (response.IsError)
            {
                return response;
            }
            // When neither the old nor the new protocol is known, the result of UpdateAssociation
            // is returned unchanged.
            if (updateProtocolId != null)
            {
                response = await _protocolRepository.MarkProtocolAsModified(updateProtocolId.Value, cancellationToken: cancellationToken);
                if (response.Value)
                {
                    _protocolRepository.UpdateCacheData(_protocolListCacheKey, cancellationToken);
                }
            }

            return response;
        }
    }
}
