/*
 * Lists leave policies, all of them or the active ones of a category, in one shared order, and
 * takes a category's default as the first active policy in that order.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Leave policies in sort order; a category's default is its first active policy.
/// </summary>
public class LeavePolicyRepository : Repository<LeavePolicy>, ILeavePolicyRepository
{
    public LeavePolicyRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Overrides the base listing so inactive policies come back too, but in the shared order.
    /// </summary>
    public override Task<List<LeavePolicy>> GetAllAsync() => Ordered(Set).ToListAsync();

    public Task<List<LeavePolicy>> GetActiveByCategoryAsync(LeaveCategory category) =>
        Ordered(Set.Where(p => p.IsActive && p.Category == category)).ToListAsync();

    public Task<List<LeavePolicy>> GetAllActiveAsync() => Ordered(Set.Where(p => p.IsActive)).ToListAsync();

    public Task<LeavePolicy?> GetDefaultByCategoryAsync(LeaveCategory category) =>
        Ordered(Set.Where(p => p.IsActive && p.Category == category)).FirstOrDefaultAsync();

    /// <summary>
    /// SortOrder comes first; Name, CreatedAt and Id break ties, so policies sharing a SortOrder
    /// still give one fixed default.
    /// </summary>
    private static IOrderedQueryable<LeavePolicy> Ordered(IQueryable<LeavePolicy> query) =>
        query.OrderBy(p => p.SortOrder).ThenBy(p => p.Name).ThenBy(p => p.CreatedAt).ThenBy(p => p.Id);
}
