/*
 * Declares one asynchronous, cancellable call that lists optical filters, wrapped in ErrorOr.
 */
using ErrorOr;
using BRITELIX.Entities.Dtos;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.BusinessLogic.IWebBridge;

public interface IOpticalFilterWebBridge
{
    Task<ErrorOr<List<OpticalFilterDto>>> GetAllOpticalFilters(CancellationToken cancellationToken);
}
