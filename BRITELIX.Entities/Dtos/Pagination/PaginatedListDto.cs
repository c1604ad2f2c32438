/*
 * A generic page of results: a nullable resources list plus metadata with page counters and
 * navigation links.
 */
namespace BRITELIX.Entities.Dtos.Pagination
{
    public class PaginatedListDto<T>
    {
        public List<T>? resources { get; set; }
        public PaginatedListMetaData metaData { get; set; }
    }

    public class PaginatedListMetaData
    {
        /// <summary>
        /// All four counters default to zero.
        /// </summary>
        public int currentPage { get; set; } = 0;
        public int perPage { get; set; } = 0;
        public int pageCount { get; set; } = 0;
        public int totalCount { get; set; } = 0;
        public PaginatedListLinks links { get; set; }
    }

    public class PaginatedListLinks
    {
        /// <summary>
        /// Only self is non-nullable, set to null! so the compiler accepts it without a value. The
        /// other links may be null.
        /// </summary>
        public string self { get; set; } = null!;
        public string? first { get; set; }
        public string? last { get; set; }
        public string? previous { get; set; }
        public string? next { get; set; }

    }
}
