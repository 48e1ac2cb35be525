/*
 * Immutable page of query results with paging metadata; the page count and the previous/next flags
 * are derived from the constructor's arguments.
 */
namespace HRSystem.Application.Common;

public record PagedResult<T>
{
    public List<T> Items { get; init; } = new();
    public int TotalCount { get; init; }
    public int Page { get; init; }
    public int PageSize { get; init; }
    public int TotalPages { get; init; }
    public bool HasPrevious => Page > 1;
    public bool HasNext => Page < TotalPages;

    public PagedResult(List<T> items, int totalCount, int page, int pageSize)
    {
        Items = items;
        TotalCount = totalCount;
        Page = page;
        PageSize = pageSize;
        // Rounds up: 45 items at 20 per page gives 2.25, so 3 pages, and zero items gives 0 pages.
        TotalPages = (int)Math.Ceiling(totalCount / (double)pageSize);
    }
}
