/*
 * Declares asynchronous, cancellable calls that read, look up, create, update and delete plate
 * types, and that count protocols per plate type. Every call reports failure through ErrorOr.
 */
using ErrorOr;
using BRITELIX.Entities.Dtos;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.BusinessLogic.IWebBridge;

public interface IPlateTypeWebBridge
{
    Task<ErrorOr<PlateTypeDto>> GetPlateType(Guid plateTypeId, CancellationToken cancellationToken);

    /// <summary>
    /// Looks a plate type up by its name together with its well counts along X and Y, rather than
    /// by id.
    /// </summary>
    Task<ErrorOr<PlateTypeDto>> FetchPlateTypeByNameAndWells(string name, int wellsX, int wellsY, CancellationToken cancellationToken);
    Task<ErrorOr<List<PlateTypeSummaryDto>>> GetAllPlateTypesSummary(bool omitServiceTypes, CancellationToken cancellationToken);

    Task<ErrorOr<bool>> UpdatePlateType(Guid plateTypeId, PlateTypeDto plateTypeDto, CancellationToken cancellationToken);

    Task<ErrorOr<PlateTypeDto>> SavePlateType(PlateTypeDto plateTypeDto, CancellationToken cancellationToken);

    /// <summary>
    /// The rows come back as lists of object, so their layout is not fixed by this signature.
    /// </summary>
    Task<ErrorOr<List<List<object>>>> FetchProtocolCount(Guid[] plateTypes, CancellationToken cancellationToken);

    /// <summary>
    /// Takes an array of nullable ids, so entries may be null.
    /// </summary>
    Task<ErrorOr<bool>> DeletePlateTypes(Guid?[] plateTypeList, CancellationToken cancellationToken);
}
