/*
 * Reads every optical filter from the repository and maps the list to DTOs, passing repository
 * errors through unchanged.
 */
using AutoMapper;
using ErrorOr;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.BusinessLogic.Mapper;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Interfaces;

namespace BRITELIX.BusinessLogic.WebBridge
{
    public class OpticalFilterWebBridge : IOpticalFilterWebBridge
    {
        private readonly IOpticalFilterRepository _opticalFilterRepository;
        private readonly IMapper _mapper;
        public OpticalFilterWebBridge(IOpticalFilterRepository opticalFilterRepository, IMapper mapper)
        {
            _opticalFilterRepository = opticalFilterRepository;
            _mapper = mapper;
        }

        public async Task<ErrorOr<List<OpticalFilterDto>>> GetAllOpticalFilters(CancellationToken cancellationToken)
        {
            var opticalFilterResponse = await _opticalFilterRepository.GetAllOpticalFilters(cancellationToken);
            if (opticalFilterResponse.IsError)
            {
                return opticalFilterResponse.Errors;
            }
            // AutoMapper maps an empty entity list to an empty DTO list, so an empty result is
            // success, not an error.
            return _mapper.Map<List<OpticalFilterDto>>(opticalFilterResponse.Value);
        }
    }
}
