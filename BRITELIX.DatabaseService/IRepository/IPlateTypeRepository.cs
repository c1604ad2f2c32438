using ErrorOr;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Pagination;
using Microsoft.EntityFrameworkCore;

namespace BRITELIX.DatabaseService.IRepository
{
    public interface IPlateTypeRepository
    {
        /// <summary>
        /// Gets the plate type.
        /// </summary>
        /// <param name="plateTypeId">gets plateType based on Id</param>
        /// <returns> the requested object of plate type.</returns>
        Task<ErrorOr<PlateType>> GetPlateType(Guid plateTypeId, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the plate type based on name and wells.
        /// </summary>
        /// <param name="name">Name of the plate type.</param>
        /// <param name="wellsX">Number of wells in the X direction.</param>
        /// <param name="wellsY">Number of wells in the Y direction.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The requested object of plate type.</returns>
        Task<ErrorOr<PlateType>> FetchPlateTypeByNameAndWells(string name, int wellsX, int wellsY, CancellationToken cancellationToken);

        /// <summary>
        /// Processes the request to get all PlateTypes summary.
        /// </summary>
        /// <param name="omitServiceTypes">When true, omit is_service = true</param>
        /// <returns> The list of all PlateTypes.</returns>
        Task<ErrorOr<List<PlateTypeSummaryDto>>> GetAllPlateTypesSummary(bool omitServiceTypes, CancellationToken cancellationToken);

        /// <summary>
        /// Processes the request to save a PlateType.
        /// </summary>
        /// <param name="plateType">request object</param>
        /// <returns> the created plate type.</returns>
        Task<ErrorOr<PlateType>> SavePlateType(PlateType plateType, CancellationToken cancellationToken);

        /// <summary>
        /// Processes the request to Update the existing PlateType information
        /// </summary>
        /// <param name="plateTypeId">PlateType Id to be updated. </param>
        /// <param name="plateType">Transaction object</param>
        /// <returns> updated entry </returns>
        Task<ErrorOr<bool>> UpdatePlateType(Guid plateTypeId, PlateType plateType, CancellationToken cancellationToken);


        /// <summary>
        /// Gets the protocol count based on plate types
        /// </summary>
        /// <param name="plateTypes">guid list of plate types</param>
        Task<ErrorOr<List<List<object>>>> FetchProtocolCount(Guid[] plateTypes, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes the specified plate types.
        /// </summary>
        /// <param name="plateTypeList">List of plate type identifiers to delete.</param>
        /// <returns>True if the deletion was successful; otherwise, false.</returns>
        Task<ErrorOr<bool>> DeletePlateTypes(Guid?[] plateTypeList, CancellationToken cancellationToken);
    }
}
