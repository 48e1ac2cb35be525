/*
 * Counts active employees in two ways: for a named tenant through a short-lived context on that
 * tenant's connection, or inside the current request's tenant context when checking a cap. Both
 * paths use the same Active filter, so they count the same rows.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using HRSystem.Infrastructure.Tenancy;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// Counts a tenant's active employees in its own database, and reserves places under the plan's
/// cap: the reservation takes a transaction-scoped advisory lock, so two requests in their own
/// transactions can't both take the last place.
/// </summary>
public class EmployeeCounting : ITenantEmployeeCountProvider, IEmployeeQuotaGuard
{
    private const long QuotaLockKey = 0x48525F51554F5441; // "HR_QUOTA"

    private readonly TenantProvider _tenantProvider;
    private readonly IServiceProvider _services;

    public EmployeeCounting(TenantProvider tenantProvider, IServiceProvider services)
    {
        _tenantProvider = tenantProvider;
        _services = services;
    }

    public static IQueryable<Employee> Active(IQueryable<Employee> employees) =>
        employees.Where(e => e.EmploymentStatus == EmploymentStatus.Active);

    public async Task<int> GetActiveEmployeeCountAsync(Guid tenantId)
    {
        // An unknown tenant id throws rather than counting zero.
        var connectionString = await _tenantProvider.GetTenantConnectionStringAsync(tenantId)
            ?? throw new InvalidOperationException($"Tenant with ID '{tenantId}' not found");
        await using var context = TenantProvider.CreateContext(connectionString);
        return await Active(context.Set<Employee>()).CountAsync();
    }

    public async Task<bool> TryReserveAsync(int additionalEmployees, int? maxEmployees, CancellationToken cancellationToken = default)
    {
        if (maxEmployees is null)
            return true;

        // The request's own context puts the lock and the count on the caller's connection and
        // transaction. The lock is taken only when a transaction is open and is released when that
        // transaction commits or rolls back; with no transaction open, the count runs unlocked.
        var context = _services.GetRequiredService<TenantDbContext>();
        if (context.Database.CurrentTransaction is not null)
            await context.Database.ExecuteSqlRawAsync("SELECT pg_advisory_xact_lock({0})", new object[] { QuotaLockKey }, cancellationToken);
        var count = await Active(context.Set<Employee>()).CountAsync(cancellationToken);
        // A null cap returns true before any query. With 48 active, 2 more and a cap of 50 the
        // result is true; 3 more gives false. Nothing is stored as reserved.
        return count + additionalEmployees <= maxEmployees.Value;
    }
}
