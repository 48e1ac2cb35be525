/*
 * Reads payroll components, and every list is sorted by SortOrder, then name, then Id, so
 * components with equal sort orders keep a fixed order. The active lists filter on IsActive, and
 * optionally on component type, before the shared ordering.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Payroll components in sort order; codes compare without case.
/// </summary>
public class PayrollComponentRepository : Repository<PayrollComponent>, IPayrollComponentRepository
{
    public PayrollComponentRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Overrides the base listing so the full list uses the same order as the active lists.
    /// </summary>
    public override Task<List<PayrollComponent>> GetAllAsync() => Ordered(Set).ToListAsync();

    public Task<List<PayrollComponent>> GetActiveByTypeAsync(ComponentType type) =>
        Ordered(Set.Where(c => c.IsActive && c.Type == type)).ToListAsync();

    public Task<List<PayrollComponent>> GetAllActiveAsync() => Ordered(Set.Where(c => c.IsActive)).ToListAsync();

    public Task<PayrollComponent?> GetByCodeAsync(string code) => Set.FirstOrDefaultAsync(c => c.Code == code);

    private static IOrderedQueryable<PayrollComponent> Ordered(IQueryable<PayrollComponent> query) =>
        query.OrderBy(c => c.SortOrder).ThenBy(c => c.Name).ThenBy(c => c.Id);
}
