/*
 * Returns all mirrors from the mirror web bridge at web/mirrors for the administrator-or-standard
 * policy, turning bridge errors into a problem response.
 */
using ErrorOr;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities;
using BRITELIX.Entities.Constants;

namespace BRITELIX.API.Controllers
{
    [Route("web/")]
    [Authorize(Policy = nameof(UserRole.AdministratorOrStandard))]
    public class MirrorController : ApiController
    {
        private readonly IMirrorWebBridge _mirrorWebBridge;

        public MirrorController(IMirrorWebBridge mirrorWebBridge, AutoMapper.IMapper mapper)
        {
            _mirrorWebBridge = mirrorWebBridge;
        }

        [HttpGet]
        [Route("mirrors")]
        public async Task<IActionResult> GetAllMirrors(CancellationToken cancellationToken)
        {
            ErrorOr<List<Entities.Dtos.MirrorDto>> resp = await _mirrorWebBridge.GetAllMirrors(cancellationToken);

            // Success returns the mirror DTO list in a 200 body, and an empty list is still a 200.
            return resp.Match(response => Ok(response), errors => Problem(errors));
        }
    }
}
