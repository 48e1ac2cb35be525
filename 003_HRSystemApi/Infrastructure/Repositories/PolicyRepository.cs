/*
 * Reads company policies for lists, search and paging. GetByIdAsync overrides the base lookup to
 * load the attached document and keep tracking. List queries start from the untracked Listed;
 * Search applies the text term, and then InSortOrder or the caller-chosen Sort orders the rows,
 * with Sort relying on Order to pick the direction.
 */
using System.Linq.Expressions;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Company policies in their sort order; a single policy comes with its attached document.
/// </summary>
public class PolicyRepository : Repository<Policy>, IPolicyRepository
{
    public PolicyRepository(TenantDbContext context) : base(context) { }

    private IQueryable<Policy> Listed => Set.AsNoTracking();

    public override Task<Policy?> GetByIdAsync(Guid id) =>
        Set.Include(p => p.Document).FirstOrDefaultAsync(p => p.Id == id);

    public Task<List<Policy>> GetByStatusAsync(PolicyStatus status) =>
        InSortOrder(Listed.Where(p => p.Status == status)).ToListAsync();

    public Task<List<Policy>> GetByCategoryAsync(string category) =>
        InSortOrder(Listed.Where(p => p.Category == category)).ToListAsync();

    public Task<List<Policy>> GetActiveAsync() => GetByStatusAsync(PolicyStatus.Active);

    public async Task<PagedResult<Policy>> GetPagedAsync(PolicyFilterDto filter)
    {
        var query = Search(Listed, filter.SearchTerm);
        // Category must match exactly, unlike the search term, which only needs to be contained in
        // it.
        if (!string.IsNullOrWhiteSpace(filter.Category))
            query = query.Where(p => p.Category == filter.Category);
        if (filter.Status.HasValue)
            query = query.Where(p => p.Status == filter.Status.Value);

        return await Sort(query, filter.SortBy, filter.SortDescending).ToPagedResultAsync(filter.Page, filter.PageSize);
    }

    /// <summary>
    /// Rows come in sort order, cut to at most limit.
    /// </summary>
    public Task<List<Policy>> SearchAsync(string searchTerm, int limit = 20) =>
        InSortOrder(Search(Listed, searchTerm)).Take(limit).ToListAsync();

    private static IQueryable<Policy> Search(IQueryable<Policy> query, string? searchTerm)
    {
        if (string.IsNullOrWhiteSpace(searchTerm))
            return query;
        // The trimmed term is matched against title, summary and category; a policy without a
        // category can still match on title or summary.
        var term = searchTerm.Trim();
        return query.Where(p => p.Title.Contains(term) || p.Summary.Contains(term)
            || (p.Category != null && p.Category.Contains(term)));
    }

    private static IOrderedQueryable<Policy> InSortOrder(IQueryable<Policy> query) =>
        query.OrderBy(p => p.SortOrder).ThenBy(p => p.Title).ThenBy(p => p.Id);

    private static IQueryable<Policy> Sort(IQueryable<Policy> query, string? sortBy, bool descending)
    {
        // sortBy is compared in lower case, so EffectiveDate and effectivedate both work; a null
        // or unknown value sorts by SortOrder.
        var sorted = sortBy?.ToLowerInvariant() switch
        {
            "title" => Order(query, p => p.Title, descending),
            "category" => Order(query, p => p.Category, descending),
            "status" => Order(query, p => p.Status, descending),
            "version" => Order(query, p => p.Version, descending),
            "effectivedate" => Order(query, p => p.EffectiveDate, descending),
            "createdat" => Order(query, p => p.CreatedAt, descending),
            _ => Order(query, p => p.SortOrder, descending),
        };
        // Title and Id always ascend as tie-breakers, even when the main key descends.
        return sorted.ThenBy(p => p.Title).ThenBy(p => p.Id);
    }

    /// <summary>
    /// Generic over the key type, so each sort key keeps its own type in the expression while one
    /// helper picks ascending or descending.
    /// </summary>
    private static IOrderedQueryable<Policy> Order<TKey>(IQueryable<Policy> query, Expression<Func<Policy, TKey>> key, bool descending) =>
        descending ? query.OrderByDescending(key) : query.OrderBy(key);
}
