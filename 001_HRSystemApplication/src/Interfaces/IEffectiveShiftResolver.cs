using HRSystem.Domain.Entities;
using HRSystem.Application.Services;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Resolves which shift template applies for a date, preferring <see cref="ShiftAssignment"/> history
/// over the rolling <see cref="Employee.ShiftStartDate"/> on the employee record.
/// </summary>
public interface IEffectiveShiftResolver
{
    /// <summary>Resolves effective working-day window for a given approved shift start date.</summary>
    Task<ShiftScheduleBounds> GetBoundsForShiftStartDateAsync(
        Guid employeeId,
        DateOnly shiftStartDate);

    /// <summary>Uses assignment window containing <paramref name="date"/>; otherwise employee anchors.</summary>
    Task<(DateOnly ShiftStartDate, ShiftScheduleBounds Bounds)> ResolveForAttendanceDateAsync(
        Guid employeeId,
        DateOnly date);

    /// <summary>Working-day set for <paramref name="date"/> per their effective shift.</summary>
    Task<HashSet<DayOfWeek>> GetWorkingDaysForDateAsync(Guid employeeId, DateOnly date);

    /// <summary>All <see cref="ShiftAssignment"/> rows whose date range overlaps <c>[from, to]</c> (inclusive).</summary>
    Task<IReadOnlyList<ShiftAssignment>> GetAssignmentsOverlappingAsync(
        Guid employeeId,
        DateOnly from,
        DateOnly to);
}
