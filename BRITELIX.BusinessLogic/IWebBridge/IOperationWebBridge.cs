/*
 * Declares asynchronous, cancellable calls that save, delete and re-parent operations within a
 * protocol, each returning ErrorOr.
 */
using ErrorOr;
using BRITELIX.Entities.Dtos;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.BusinessLogic.IWebBridge;

public interface IOperationWebBridge
{
    Task<ErrorOr<OperationDto>> SaveOperation(OperationDto operationDto, Guid protocolId, CancellationToken cancellationToken);

    Task<ErrorOr<bool>> DeleteOperation(int operationId, Guid protocolId, CancellationToken cancellationToken);

    /// <summary>
    /// Both the parent operation id and the protocol id are nullable here, unlike in the save and
    /// delete calls.
    /// </summary>
    Task<ErrorOr<bool>> UpdateAssociation(int operationId, int? parentOperationId, Guid? protocolId, CancellationToken cancellationToken);
}
