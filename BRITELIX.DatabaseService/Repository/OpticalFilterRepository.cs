/*
 * Reads every row of the optical filter table through the injected database context and returns
 * the list wrapped in an ErrorOr result, substituting a not-found error when the list value is
 * null.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos.Resources;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.DatabaseService.Repository;

public class OpticalFilterRepository : IOpticalFilterRepository
{
    #region Private Properties

    private readonly ProtocolDBContext _context;

    #endregion Private Properties

    #region Constructor

    public OpticalFilterRepository(ProtocolDBContext context)
    {
        _context = context;
    }

    #endregion Constructor

    /// <summary>
    /// Function to retrieve all available optical filter configurations stored in the database.
    /// </summary>
    /// <returns></returns>
    public async Task<ErrorOr<List<OpticalFilter>>> GetAllOpticalFilters(CancellationToken cancellationToken)
    {
        // The awaited list converts implicitly into ErrorOr; an empty table produces an empty list
        // here, so only a null value reaches the not-found branch below.
        ErrorOr<List<OpticalFilter>> filtersResult = await _context.optical_filter.ToListAsync(cancellationToken);

        if (filtersResult.Value is null)
        {
            return Errors.Common.NotFound(
                ValidationErrorMessage.OPTICAL_FILTER_NOTFOUND_CODE,
                ValidationErrorMessage.OPTICAL_FILTER_NOTFOUND);
        }

        return filtersResult;
    }
}
