/*
 * Keeps one leave balance row per employee, category and year. Counter changes go through
 * UpdateAsync as a single database UPDATE whose new values are computed from the stored ones.
 * Concurrent changes therefore each apply their own difference instead of overwriting each other.
 * GetOrCreateAsync handles two requests inserting the same row at once.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Leave ledger rows per employee, category and year; counters change in the database, so concurrent requests add up.
/// </summary>
public class EmployeeLeaveBalanceRepository : IEmployeeLeaveBalanceRepository
{
    private readonly TenantDbContext _context;

    public EmployeeLeaveBalanceRepository(TenantDbContext context) => _context = context;

    private DbSet<EmployeeLeaveBalance> Balances => _context.Set<EmployeeLeaveBalance>();

    public Task<EmployeeLeaveBalance?> GetAsync(Guid employeeId, LeaveCategory category, int year) =>
        Balances.FirstOrDefaultAsync(b => b.EmployeeId == employeeId && b.Category == category && b.Year == year);

    public Task<List<EmployeeLeaveBalance>> GetByEmployeeAsync(Guid employeeId, int year) =>
        Balances.Where(b => b.EmployeeId == employeeId && b.Year == year).OrderBy(b => b.Category).ToListAsync();

    /// <summary>
    /// An existing row is returned as it is, so entitled and carriedOver are ignored. On a lost
    /// insert race, the other row gets this entitled value but keeps its own CarriedOver.
    /// </summary>
    public async Task<EmployeeLeaveBalance> GetOrCreateAsync(
        Guid employeeId, LeaveCategory category, int year, decimal entitled, decimal carriedOver = 0m)
    {
        var existing = await GetAsync(employeeId, category, year);
        if (existing is not null)
            return existing;

        var balance = new EmployeeLeaveBalance
        {
            EmployeeId = employeeId,
            Category = category,
            Year = year,
            Entitled = entitled,
            CarriedOver = carriedOver
        };
        Balances.Add(balance);
        try
        {
            await _context.SaveChangesAsync();
            return balance;
        }
        catch (DbUpdateException ex) when (LeaveBalanceConcurrency.IsConcurrentCreate(ex))
        {
            // The failed insert is detached so the next SaveChangesAsync does not try it again.
            _context.Entry(balance).State = EntityState.Detached;
        }

        // This re-reads the row the other request created; if it is still missing, an exception is
        // thrown.
        var winner = await GetAsync(employeeId, category, year)
            ?? throw new InvalidOperationException("The leave balance row created concurrently could not be read.");
        winner.Entitled = entitled;
        winner.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return winner;
    }

    public Task IncrementPendingAsync(Guid employeeId, LeaveCategory category, int year, decimal days) =>
        UpdateAsync(employeeId, category, year, s => s.SetProperty(b => b.Pending, b => b.Pending + days));

    /// <summary>
    /// Moves days from Pending to Used in one statement. Pending is floored at zero: Pending 2 with
    /// days 3 becomes 0, while Used grows by 3.
    /// </summary>
    public Task ApprovePendingAsync(Guid employeeId, LeaveCategory category, int year, decimal days) =>
        UpdateAsync(employeeId, category, year, s => s
            .SetProperty(b => b.Pending, b => b.Pending > days ? b.Pending - days : 0m)
            .SetProperty(b => b.Used, b => b.Used + days));

    public Task DecrementPendingAsync(Guid employeeId, LeaveCategory category, int year, decimal days) =>
        UpdateAsync(employeeId, category, year, s => s.SetProperty(b => b.Pending, b => b.Pending > days ? b.Pending - days : 0m));

    /// <summary>
    /// Used is floored at zero: Used 1.5 minus 2 gives 0.
    /// </summary>
    public Task DecrementUsedAsync(Guid employeeId, LeaveCategory category, int year, decimal days) =>
        UpdateAsync(employeeId, category, year, s => s.SetProperty(b => b.Used, b => b.Used > days ? b.Used - days : 0m));

    /// <summary>
    /// Sets Entitled to an absolute value rather than adjusting it.
    /// </summary>
    public Task UpdateEntitledAsync(Guid employeeId, LeaveCategory category, int year, decimal entitled) =>
        UpdateAsync(employeeId, category, year, s => s.SetProperty(b => b.Entitled, entitled));

    /// <summary>
    /// Changes the row in one statement (no row, no change) and refreshes a copy this context already tracks.
    /// </summary>
    private async Task UpdateAsync(
        Guid employeeId, LeaveCategory category, int year, Action<UpdateSettersBuilder<EmployeeLeaveBalance>> setters)
    {
        // The timestamp is taken once and written by the same statement as the counters.
        var now = DateTime.UtcNow;
        await Balances
            .Where(b => b.EmployeeId == employeeId && b.Category == category && b.Year == year)
            .ExecuteUpdateAsync(s =>
            {
                setters(s);
                s.SetProperty(b => b.UpdatedAt, now);
            });

        // Local searches only entities this context already tracks. Reloading such a copy replaces
        // its stale counters with the values just written.
        var tracked = Balances.Local.FirstOrDefault(b => b.EmployeeId == employeeId && b.Category == category && b.Year == year);
        if (tracked is not null)
            await _context.Entry(tracked).ReloadAsync();
    }
}
