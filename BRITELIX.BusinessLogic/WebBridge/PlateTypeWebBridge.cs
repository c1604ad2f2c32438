/*
 * Thin layer over the plate type repository. Each method forwards the call, returns the
 * repository's Errors unchanged on failure, and maps between entities and DTOs with AutoMapper.
 * Writes stamp audit fields with the user id read once at construction. UpdatePlateType loads the
 * stored entity first and maps the DTO onto it, so properties the mapping does not set keep their
 * stored values.
 */
using AutoMapper;
using ErrorOr;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.Interfaces;

namespace BRITELIX.BusinessLogic.WebBridge
{
    public class PlateTypeWebBridge : IPlateTypeWebBridge
    {
        private readonly IPlateTypeRepository _plateTypeRepository;
        private readonly IMapper _mapper;
        /// <summary>
        /// Empty string when the resolver returns no user, so the audit fields are never null.
        /// </summary>
        private readonly string _loggedInUserId;
        private readonly IUserResolverService _userResolverService;

        public PlateTypeWebBridge(
            IPlateTypeRepository plateTypeRepository,
            IMapper mapper,
            IUserResolverService userService)
        {
            _plateTypeRepository = plateTypeRepository;
            _mapper = mapper;
            _userResolverService = userService;
            _loggedInUserId = _userResolverService.GetUserId() ?? string.Empty;
        }

        /// <summary>
        /// Looks up by name plus well grid size (wellsX by wellsY) and returns the repository's
        /// error as-is when there is no match.
        /// </summary>
        public async Task<ErrorOr<PlateTypeDto>> FetchPlateTypeByNameAndWells(string name, int wellsX, int wellsY, CancellationToken cancellationToken)
        {

            var platetypeResponse = await _plateTypeRepository.FetchPlateTypeByNameAndWells(name, wellsX, wellsY, cancellationToken);
            if (platetypeResponse.IsError)
            {
                return platetypeResponse.Errors;
            }
            var platetype = _mapper.Map<PlateTypeDto>(platetypeResponse.Value);
            return platetype;
        }

        /// <summary>
        /// The omitServiceTypes flag goes to the repository untouched; filtering happens there.
        /// </summary>
        public async Task<ErrorOr<List<PlateTypeSummaryDto>>> GetAllPlateTypesSummary(bool omitServiceTypes, CancellationToken cancellationToken)
        {
            var plateTypeResponse = await _plateTypeRepository.GetAllPlateTypesSummary(omitServiceTypes, cancellationToken);
            if (plateTypeResponse.IsError)
            {
                return plateTypeResponse.Errors;
            }
            return _mapper.Map<List<PlateTypeSummaryDto>>(plateTypeResponse.Value);
        }

        public async Task<ErrorOr<PlateTypeDto>> SavePlateType(PlateTypeDto plateTypeDto, CancellationToken cancellationToken)
        {
            // A fresh Guid always replaces any Guid the caller supplied, and the caller's DTO is
            // changed in place.
            plateTypeDto.Guid = Guid.NewGuid();
            plateTypeDto.CreatedBy = plateTypeDto.LastModifiedBy = _loggedInUserId;
            var plateType = _mapper.Map<PlateType>(plateTypeDto);
            // Timestamps are set on the entity after mapping, so DTO values for them are
            // overwritten.
            plateType.CreatedAt = plateType.LastModifiedAt = DateTime.UtcNow;
            var plateTypeResponse = await _plateTypeRepository.SavePlateType(plateType, cancellationToken);
            if(plateTypeResponse.IsError)
            {
                return plateTypeResponse.Errors;
            }
            return _mapper.Map<PlateTypeDto>(plateTypeResponse.Value);
        }

        public async Task<ErrorOr<PlateTypeDto>> GetPlateType(Guid plateTypeId, CancellationToken cancellationToken)
        {
            var plateTypeResponse = await _plateTypeRepository.GetPlateType(plateTypeId, cancellationToken);
            if (plateTypeResponse.IsError)
            {
                return plateTypeResponse.Errors;
            }
            var plateType = _mapper.Map<PlateTypeDto>(plateTypeResponse.Value);
            return plateType;
        }

        public async Task<ErrorOr<bool>> UpdatePlateType(Guid plateTypeId, PlateTypeDto plateTypeDto, CancellationToken cancellationToken)
        {
            var plateTypeResponse = await _plateTypeRepository.GetPlateType(plateTypeId, cancellationToken);
            if (plateTypeResponse.IsError)
            {
                return plateTypeResponse.Errors;
            }
            ErrorOr<bool> response = false;
            plateTypeDto.LastModifiedBy = _loggedInUserId;
            // Maps the DTO onto the loaded entity in place, and the implicit ErrorOr conversion
            // stores it back. LastModifiedAt is not set here, unlike in SavePlateType.
            plateTypeResponse = _mapper.Map(plateTypeDto, plateTypeResponse.Value);
            response = await _plateTypeRepository.UpdatePlateType(plateTypeId, plateTypeResponse.Value, cancellationToken);
            return response;
        }

        /// <summary>
        /// The repository's row data is returned as-is, with no mapping.
        /// </summary>
        public async Task<ErrorOr<List<List<object>>>> FetchProtocolCount(Guid[] plateTypes, CancellationToken cancellationToken)
        {
            return await _plateTypeRepository.FetchProtocolCount(plateTypes, cancellationToken);
        }

        public async Task<ErrorOr<bool>> DeletePlateTypes(Guid?[] plateTypeList, CancellationToken cancellationToken)
        {
            // A null or empty list returns false without calling the repository.
            ErrorOr<bool> response = false;
            if (plateTypeList != null && plateTypeList.Length > 0)
            {
                response = await _plateTypeRepository.DeletePlateTypes(plateTypeList, cancellationToken);
            }
            return response;
        }
    }
}
