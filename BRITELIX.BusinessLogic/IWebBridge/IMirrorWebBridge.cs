using ErrorOr;
using Microsoft.AspNetCore.Mvc;
using BRITELIX.Entities.Dtos;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.BusinessLogic.IWebBridge
{
    public interface IMirrorWebBridge
    {
        /// <summary>
        /// Get all mirrors available on the device.
        /// </summary>
        Task<ErrorOr<List<MirrorDto>>> GetAllMirrors(CancellationToken cancellationToken);
    }
}
