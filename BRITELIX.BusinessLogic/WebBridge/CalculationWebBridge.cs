/*
 * Saves and deletes a protocol's calculations, reporting failures as ErrorOr errors instead of
 * throwing. Saving maps the DTO to an entity and stamps its audit fields. It then loads the
 * protocol, stores the calculation against the protocol's version, marks the protocol modified and
 * clears the cached protocol list. Deleting fetches the calculation within the given protocol,
 * removes it and marks the protocol modified. The cache is cleared only when that marking returns
 * true. The user id is read once in the constructor and used for the audit fields.
 */
using AutoMapper;
using ErrorOr;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.BusinessLogic.Mapper;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Interfaces;

namespace BRITELIX.BusinessLogic.WebBridge
{
    public class CalculationWebBridge : ICalculationWebBridge
    {
        private readonly ICalculationRepository _calculationRepository;
        private readonly IMapper _mapper;
        private readonly string _loggedInUserId;
        private readonly IUserResolverService _userResolverService;
        private readonly IProtocolRepository _protocolRepository;

        /// <summary>
        /// Cache key of the protocol list, which is cleared after a calculation change.
        /// </summary>
        private const string _protocolListCacheKey = "getallprotocols";
        public CalculationWebBridge(ICalculationRepository calculationRepository, IMapper mapper,
            IUserResolverService userService, IProtocolRepository protocolRepository)
        {
            _calculationRepository = calculationRepository;
            _mapper = mapper;
            _userResolverService = userService;
            // A null user id becomes an empty string, so the audit user fields are never set to
            // null.
            _loggedInUserId = _userResolverService.GetUserId() ?? string.Empty;
            _protocolRepository = protocolRepository;
        }

        public async Task<ErrorOr<CalculationDto>> SaveCalculation(Guid protocolId, CalculationDto calculationDto, CancellationToken cancellationToken)
        {
            if(calculationDto is not null){
            // Both audit user fields take the logged-in user on every save.
            calculationDto.CreatedBy = calculationDto.LastModifiedBy = _loggedInUserId;
            //convert dto to entity.
            var calculationEntity = CalculationMapper.MapFromDtoToEntity(_mapper, calculationDto);
            if(calculationEntity is not null){
               
                calculationEntity.CreatedAt = calculationEntity.LastModifiedAt = DateTime.UtcNow;

                //fetch protocol
                var protocol = await _protocolRepository.GetProtocol(protocolId, true, cancellationToken, ProtocolStep.CALCULATIONS);
                if (protocol.IsError)
                {
                    return protocol.Errors;
                }

                // When Calculations is null, nothing is stored and the protocol is not marked
                // modified, but the mapped entity is still returned and the cache is still
                // cleared.
                if (protocol.Value.Calculations is not null)
                {
                    calculationEntity.ProtocolId = protocolId;
                    // Ties the calculation to the protocol version read just above.
                    calculationEntity.ProtocolVersion = protocol.Value.Version;
                    //save calculation
                    var calcResult = await _calculationRepository.SaveCalculation(calculationEntity, cancellationToken);
                    if (calcResult.IsError)
                    {
                        return calcResult.Errors;
                    }

                    // Replaces the local entity with the one the repository returned, so the DTO
                    // sent back reflects the stored state.
                    calculationEntity = calcResult.Value;


                    //mark protocol as modified.
                    await _protocolRepository.MarkProtocolAsModified(protocolId, protocol.Value.Version, true, cancellationToken);

                }
                var result = CalculationMapper.MapFromEntityToDto(_mapper, calculationEntity);
                // The cache is cleared only when mapping back to a DTO succeeds.
                if(result is not null)
                {
                    //Remove cached data related to protocol list because it has been modified.
                    _protocolRepository.UpdateCacheData(_protocolListCacheKey, cancellationToken);
                }
                return result;
            }
                // Reached when the DTO could not be mapped to an entity.
                return Errors.Common.Failure(ValidationErrorMessage.CALCULATION_MAPPER_ISSUE_CODE, ValidationErrorMessage.CALCULATION_MAPPER_ISSUE);
            }
            // Reached when the DTO is null.
            return Errors.Common.Failure(ValidationErrorMessage.INVALID_DATA, ValidationErrorMessage.INVALID_DATA);
        }

        public async Task<ErrorOr<bool>> DeleteCalculation(Guid calculationId, Guid protocolId, CancellationToken cancellationToken)
        {
            ErrorOr<bool> response = false;
            // Looks the calculation up by both ids, so a calculation that belongs to another
            // protocol produces an error here.
            var calculation = await _calculationRepository.FetchCalculation(calculationId, protocolId, cancellationToken);
            if (calculation.IsError)
            {
                return calculation.Errors;
            }

            //delete calculation
            response = await _calculationRepository.DeleteCalculation(calculation.Value, cancellationToken);
            if (response.IsError)
            {
                return response;
            }

            //mark protocol as modified.
            response = await _protocolRepository.MarkProtocolAsModified(protocolId, null, true, cancellationToken);
            if (response.IsError)
            {
                return response.Errors;
            }

            // The method returns the value from the mark call, so a true result means the protocol
            // was marked and the cache was cleared.
            if (response.Value)
            {
                //Remove cached data related to protocol list because it has been modified.
                _protocolRepository.UpdateCacheData(_protocolListCacheKey, cancellationToken);
            }

            return response;
        }
    }
}
