using ErrorOr;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Pagination;
using Microsoft.EntityFrameworkCore;

namespace BRITELIX.DatabaseService.IRepository
{
    public interface IScreenRepository
    {
        /// <summary>
        /// Processes the request to save a Screen.
        /// </summary>
        /// <param name="screen">request object</param>
        /// <returns> the created screen.</returns>
        Task<ErrorOr<Screen>> SaveScreen(Screen screen, CancellationToken cancellationToken);

        /// <summary>
        /// Gets a screen based on its request
        /// </summary>
        /// <returns> the requested screen object </returns>
        Task<ErrorOr<Screen>> FetchScreen(int screenId, bool includeResults, CancellationToken cancellationToken);

        /// <summary>
        /// Fetches a filtered list of screens.
        /// </summary>
        /// <param name="filters">Search filter to retrieve the screens.</param>
        /// <returns>Paginated list of screens.</returns>
        Task<ErrorOr<PaginatedListDto<ScreenResultList>>> FetchScreenList(FetchListQuery filters, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes the specified screen.
        /// </summary>
        /// <param name="screenIds"> All screen ids to be deleted</param>
        /// <returns>True if the deletion was successful; otherwise, false.</returns>
        Task<ErrorOr<bool>> DeleteScreen(ScreenIdListDto screenIds, CancellationToken cancellationToken);

        /// <summary>
        /// Processes the request to Update the existing screen information
        /// </summary>
        /// <param name="updateScreen">Screen object to update. </param>
        /// <returns> updated entry </returns>
        Task<ErrorOr<bool>> UpdateScreen(Screen updateScreen, CancellationToken cancellationToken);

        /// <summary>
        /// Get the number of protocols used to create a screen 
        /// </summary>
        /// <param name="protocolId">Protocol id to check against</param>
        /// <param name="protocolVersion">Protocol version number to check against</param>
        Task<ErrorOr<int>> FindProtocolScreenCountAsync(Guid protocolId, Guid? protocolVersion, CancellationToken cancellationToken);

        Task<ErrorOr<bool>> SyncScreenWithNewProtocolVersion(int screenId, Guid protocolVersion, Dictionary<int, int> operationIdMappings, CancellationToken cancellationToken);
        Task<ErrorOr<bool>> MarkScreenAsModified(int screenId, CancellationToken cancellationToken);
    }
}
