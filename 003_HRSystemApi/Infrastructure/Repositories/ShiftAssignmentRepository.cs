/*
 * Queries employees' dated shift assignments. A period starts at EffectiveFrom and runs to
 * EffectiveTo, or stays open when EffectiveTo is null. Both ends are inclusive. Where several
 * assignments cover a date, the latest EffectiveFrom wins, then the latest CreatedAt. Overnight
 * shifts are found by checking the assignment that covered the day before.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Dated history of employees' shifts; reads for shift resolution come with the work shift.
/// </summary>
public class ShiftAssignmentRepository : Repository<ShiftAssignment>, IShiftAssignmentRepository
{
    public ShiftAssignmentRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// No-tracking and with the work shift loaded. Both ends count, so an assignment ending on a
    /// date still covers it.
    /// </summary>
    private IQueryable<ShiftAssignment> Covering(Guid employeeId, DateOnly date) =>
        Set.AsNoTracking().Include(a => a.WorkShift)
            .Where(a => a.EmployeeId == employeeId && a.EffectiveFrom <= date && (a.EffectiveTo == null || a.EffectiveTo >= date));

    /// <summary>
    /// The newest assignment wins when several cover the date.
    /// </summary>
    public Task<ShiftAssignment?> GetCoveringDateAsync(Guid employeeId, DateOnly date) =>
        Covering(employeeId, date)
            .OrderByDescending(a => a.EffectiveFrom).ThenByDescending(a => a.CreatedAt)
            .FirstOrDefaultAsync();

    /// <summary>
    /// Tracked, so the caller can set EffectiveTo on the open assignment and save.
    /// </summary>
    public Task<ShiftAssignment?> GetOpenAssignmentAsync(Guid employeeId) =>
        Set.Where(a => a.EmployeeId == employeeId && a.EffectiveTo == null)
            .OrderByDescending(a => a.EffectiveFrom).ThenByDescending(a => a.CreatedAt)
            .FirstOrDefaultAsync();

    /// <summary>
    /// Finds every assignment that touches the range, even partly, oldest first.
    /// </summary>
    public Task<List<ShiftAssignment>> GetOverlappingAsync(Guid employeeId, DateOnly from, DateOnly to) =>
        Set.AsNoTracking().Include(a => a.WorkShift)
            .Where(a => a.EmployeeId == employeeId && a.EffectiveFrom <= to && (a.EffectiveTo == null || a.EffectiveTo >= from))
            .OrderBy(a => a.EffectiveFrom).ThenBy(a => a.CreatedAt)
            .ToListAsync();

    /// <summary>
    /// A shift whose end time is not after its start time crosses midnight. If the local time is
    /// still before the start time, yesterday's shift may still be running. For example, a
    /// 22:00–06:00 shift at 03:00 matches, because 06:00 ≤ 22:00 and 03:00 &lt; 22:00.
    /// </summary>
    public Task<List<ShiftAssignment>> GetOpenOvernightCandidatesAsync(Guid employeeId, DateOnly localToday, TimeSpan localTime) =>
        Covering(employeeId, localToday.AddDays(-1))
            .Where(a => a.WorkShift!.EndTime <= a.WorkShift.StartTime && localTime < a.WorkShift.StartTime)
            .OrderByDescending(a => a.EffectiveFrom).ThenByDescending(a => a.CreatedAt)
            .ToListAsync();
}
