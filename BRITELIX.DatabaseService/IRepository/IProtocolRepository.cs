using ErrorOr;
using BRITELIX.DatabaseService.Repository;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Pagination;
using BRITELIX.Entities.EnumTypes;
using Microsoft.EntityFrameworkCore;

namespace BRITELIX.DatabaseService.IRepository;

public interface IProtocolRepository
{

    /// <summary>
    /// Returns protocol entry based on the identification number, The current or all versions
    /// protocol details.
    /// </summary>
    /// <param name="isCurrent">True=Current protocol, False=All version, Null=configuration, version is used if provided</param>
    /// <param name="configurationStep">Current configuration step, version is excluded. isCurrent is either null or false</param>
    /// <param name="version">If provided and isCurrent = false, configurationStep is excluded. Used in comparison</param>
    Task<ErrorOr<Protocol>> GetProtocol(Guid protocolId, bool? isCurrent = true, CancellationToken cancellationToken = default, ProtocolStep? protocolStep = null,  Guid? version = null, bool getParallelDescriptions = false);

    /// <summary>
    /// Fetches a filtered list of protocols.
    /// </summary>
    /// <param name="filter">Search filter to retrieve the protocols.</param>
    /// <returns>Paginated list of protocols.</returns>
    Task<ErrorOr<PaginatedListDto<Protocol>>> GetAllProtocols(FetchListQuery filter, CancellationToken cancellationToken);
    /// <summary>
    /// Processes the request to save a Protocol.
    /// </summary>
    /// <param name="protocol">request object</param>
    /// <returns> the created protocol.</returns>
    Task<ErrorOr<Protocol>> SaveProtocol(Protocol protocol, CancellationToken cancellationToken);

    /// <summary>
    /// Update protocol information
    /// </summary>
    Task<ErrorOr<bool>> UpdateProtocol(Protocol updateProtocol, ProtocolStep? configurationStep, CancellationToken cancellationToken);
    Task<ErrorOr<bool>> CheckProtocolNameExists(string protocolName, CancellationToken cancellationToken);

    /// <summary>
    /// Update the ordinal values of entities to reflectin order drag and drops
    /// </summary>
    Task<ErrorOr<bool>> UpdateSequenceOrdinals<TEntity>(object entityId, int newOrdinal, CancellationToken cancellationToken) where TEntity : class;
    Task<ErrorOr<List<string>>> SearchProtocolNames(string protocolName, CancellationToken cancellationToken);

    /// <summary>
    /// Get the current and all saved versions
    /// </summary>
    Task<ErrorOr<List<Protocol>>> GetAllProtocolWithFullDetails(Guid protocolId, bool? isCurrent, ProtocolStep? configurationStep, CancellationToken cancellationToken, Guid? version = null);

    Task<ErrorOr<bool>> DeleteProtocol(Guid protocolId, CancellationToken cancellationToken);

    Task<ErrorOr<bool>> DeleteProtocols(List<Guid> protocolIds, CancellationToken cancellationToken);

    Task<ErrorOr<List<Protocol>>> GetProtocols(List<Guid> protocolIds, CancellationToken cancellationToken);

    /// <summary>
    /// Reset samples information when a screen is is modified. The group positions and PlateMap version
    /// tables used in the screen are removed from the database.
    /// </summary>
    Task<ErrorOr<bool>> ResetSampleGroups(PlateMap plateMap, CancellationToken cancellationToken);

    Task UpdateCacheData(string cacheKey, CancellationToken cancellationToken);

    /// <summary>
    /// Mark a protocol as modified
    /// </summary>
    /// <param name="version"> Old protocol version used by screens. Used to get current version from table,
    /// the null value indicates the latest current version requested </param>
    /// <param name="isCurrent"> Flag to indicate whether the protocol is current or not</param>
    Task<ErrorOr<bool>> MarkProtocolAsModified(Guid protocolId, Guid? version = null, bool isCurrent = true, CancellationToken cancellationToken = default);
}
