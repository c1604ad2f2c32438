using AutoMapper;
using ErrorOr;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Resources;

namespace BRITELIX.BusinessLogic.WebBridge
{
    /// <summary>
    /// MirrorWebBridge class for managing mirror-related operations
    /// </summary>
    public class MirrorWebBridge : IMirrorWebBridge
    {
        private readonly IMirrorRepository _mirrorRepository;
        private readonly IMapper _mapper;
        
        /// <summary>
        /// Constructor for MirrorWebBridge class
        /// </summary>
        /// <param name="mirrorRepository">Instance of IMirrorRepository</param>
        /// <param name="mapper">Instance of IMapper</param>
        public MirrorWebBridge(IMirrorRepository mirrorRepository, IMapper mapper)
        {
            _mirrorRepository = mirrorRepository;
            _mapper = mapper;
        }


        /// <summary>
        /// Gets all mirrors available in the system
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for async operations</param>
        /// <returns>List of all available mirrors or error</returns>
        public async Task<ErrorOr<List<MirrorDto>>> GetAllMirrors(CancellationToken cancellationToken)
        {
            // Repository errors are passed through unchanged. Only a successful result is mapped.
            var mirrorResult = await _mirrorRepository.GetAllMirrors(cancellationToken);
            if (mirrorResult.IsError)
            {
                return mirrorResult.Errors;
            }
            // The whole entity list is converted in one call. This relies on an AutoMapper profile
            // that maps the entity type to MirrorDto.
            return _mapper.Map<List<MirrorDto>>(mirrorResult.Value);
        }
    }
}
