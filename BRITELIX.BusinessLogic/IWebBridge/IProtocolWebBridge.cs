/*
 * Declares protocol management calls. They fetch one protocol or a paged, filtered list, save a
 * protocol, and update it for a given step. They also reorder sequence ordinals, check for a name
 * and list names that match one, duplicate a protocol under a new name, and delete one protocol or
 * several. Others report which protocols cannot be deleted, fetch the latest version and
 * reconfigure calculations. Every call is asynchronous, takes a cancellation token and returns
 * ErrorOr.
 */
using ErrorOr;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Pagination;
using BRITELIX.Entities.EnumTypes;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace BRITELIX.BusinessLogic.IWebBridge;

public interface IProtocolWebBridge
{
    /// <summary>
    /// The version parameter is optional and defaults to null, so the language requires it after
    /// the required cancellation token. isCurrent is nullable as well.
    /// </summary>
    Task<ErrorOr<ProtocolDto>> GetProtocol(Guid protocolId, bool? isCurrent, CancellationToken cancellationToken, Guid? version = default);

    Task<ErrorOr<PaginatedListDto<ProtocolListItemDto>>> GetAllProtocols(FetchListQuery filter, CancellationToken cancellationToken);

    Task<ErrorOr<ProtocolDto>> SaveProtocol(ProtocolDto protocolDto, CancellationToken cancellationToken);

    Task<ErrorOr<bool>> UpdateProtocol(Guid protocolId, ProtocolDto updateProtocol, ProtocolStep configurationStep, CancellationToken cancellationToken);

    Task<ErrorOr<bool>> UpdateSequenceOrdinals(Guid protocolId, OrdinalUpdateDto ordinalUpdateDto, CancellationToken cancellationToken);

    Task<ErrorOr<bool>> CheckProtocolNameExists(string protocolName, CancellationToken cancellationToken);

    /// <summary>
    /// Takes the name for the copy separately from the id of the source protocol.
    /// </summary>
    Task<ErrorOr<ProtocolDto>> DuplicateProtocol(Guid protocolId, string protocolName, CancellationToken cancellationToken);

    Task<ErrorOr<bool>> DeleteProtocol(Guid protocolId, CancellationToken cancellationToken);

    Task<ErrorOr<bool>> DeleteProtocols(List<Guid> protocolIds, CancellationToken cancellationToken);

    Task<ErrorOr<List<Guid>>> GetUndeletableProtocols(List<Guid> protocolIds, CancellationToken cancellationToken);

    Task<ErrorOr<ProtocolDto>> FetchLatestVersion(Guid protocolId, CancellationToken cancellationToken);

    Task<ErrorOr<List<string>>> GetMatchingProtocolNames(string protocolName, CancellationToken cancellationToken);

    /// <summary>
    /// Returns a named tuple inside ErrorOr: whether the calculations changed, an optional version
    /// id, and a dictionary from int operation ids to int operation ids. A method with the same
    /// name on the screen bridge takes a screen id and a protocol instead.
    /// </summary>
    Task<ErrorOr<(bool calculationsChanged, Guid? version, Dictionary<int, int> operationIdMappings)>> ReConfigureCalculations(
                                                         Guid protocolId,
                                                         Guid protocolVersion,
                                                         int screenCount,
                                                         List<CalculationDto> calculations,
                                                         CancellationToken cancellationToken);
}
