/*
 * Declares export operations: creating and deleting auto-export definitions by string protocol and
 * export ids, and preparing single or batch protocol exports as file results, each wrapped in
 * ErrorOr.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ErrorOr;
using Microsoft.AspNetCore.Mvc;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;
using BRITELIX.Entities.Dtos.Exports;

namespace BRITELIX.BusinessLogic.IWebBridge;

public interface IExportWebBridge
{
    Task<ErrorOr<AutoExportDto>> CreateExport(string protocolId, AutoExportDto exportDto, CancellationToken cancellationToken);
    Task<ErrorOr<bool>> DeleteExport(string protocolId, string exportId, CancellationToken cancellationToken);
    /// <summary>
    /// Calculation results are optional and default to null.
    /// </summary>
    Task<ErrorOr<FileContentResult>> PrepareProtocolExport(ExportRequestDto request, ScreenDto screen, List<DataSet> calculationResults = null, CancellationToken cancellationToken = default);
    Task<ErrorOr<FileContentResult>> PrepareBatchProtocolExport(BatchExportRequestDto request, CancellationToken cancellationToken);
}
