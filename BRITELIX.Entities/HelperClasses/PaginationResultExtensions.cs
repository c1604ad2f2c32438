/*
 * Fetches one page of a query and the total count of the whole query, then returns both as a
 * PaginatedListDto.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using BRITELIX.Entities.Dtos.Pagination;

namespace BRITELIX.Entities.HelperClasses;

public static class PaginationResultExtensions
{
    public static async Task<ErrorOr<PaginatedListDto<T>>> GetPaginatedResult<T>(this IQueryable<T> query, int pageIndex, int pageSize, CancellationToken cancellationToken)
    {
        // pageIndex is zero-based: index 2 with size 10 skips 20 and takes 10; pageCount holds the
        // number of items on this page.
        var result = new PaginatedListDto<T>
        {
            resources = await query
            .Skip(pageIndex * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken)
        };

        result.metaData = new PaginatedListMetaData
        {
            currentPage = pageIndex,
            pageCount = result.resources.Count,
            perPage = pageSize,
            totalCount = await query.CountAsync(),
            links = null
        };

        return result;
    }
}
