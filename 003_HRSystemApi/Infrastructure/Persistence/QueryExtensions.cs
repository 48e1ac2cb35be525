using HRSystem.Application.Common;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Persistence;

public static class QueryExtensions
{
    /// <summary>
    /// One page of an ordered query and the count of all its rows; a page below 1 reads as 1 and
    /// a page size below 1 as <paramref name="defaultPageSize"/>.
    /// </summary>
    public static async Task<PagedResult<T>> ToPagedResultAsync<T>(this IQueryable<T> query, int page, int pageSize,
        int defaultPageSize = 20)
    {
        page = Math.Max(page, 1);
        pageSize = pageSize < 1 ? defaultPageSize : pageSize;
        var total = await query.CountAsync();
        var items = await query.Skip((page - 1) * pageSize).Take(pageSize).ToListAsync();
        return new PagedResult<T>(items, total, page, pageSize);
    }
}
