/*
 * Picks the shift time bounds and working days that apply to an employee on a given date. For
 * bounds it tries, in order, the shift assignment covering that date, then the employee's own
 * active shift, then company business hours. GetBoundsForShiftStartDateAsync does the first two
 * steps, and ResolveForAttendanceDateAsync calls it for the date and for the day before, so an
 * overnight shift begun the previous day can claim the date. Working days follow a similar chain,
 * where an assignment's own mask takes precedence over its shift's mask. No state is held beyond
 * the injected repositories and logger.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Resolves shift bounds using the same priority chain for attendance and calendar services.
/// Prefers the shift that covers the evaluated date — not the employee's current default shift.
/// </summary>
public class EffectiveShiftResolver : IEffectiveShiftResolver
{
    private readonly IShiftAssignmentRepository _shiftAssignmentRepository;
    private readonly ICompanyProfileRepository _companyProfileRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly ILogger<EffectiveShiftResolver> _logger;

    public EffectiveShiftResolver(
        IShiftAssignmentRepository shiftAssignmentRepository,
        ICompanyProfileRepository companyProfileRepository,
        IEmployeeRepository employeeRepository,
        ILogger<EffectiveShiftResolver> logger)
    {
        _shiftAssignmentRepository = shiftAssignmentRepository;
        _companyProfileRepository = companyProfileRepository;
        _employeeRepository = employeeRepository;
        _logger = logger;
    }

    public async Task<ShiftScheduleBounds?> GetBoundsForShiftStartDateAsync(Guid employeeId, DateOnly shiftStartDate)
    {
        var assignment = await _shiftAssignmentRepository.GetCoveringDateAsync(employeeId, shiftStartDate);
        if (assignment?.WorkShift is not null)
        {
            // The assignment's own working-day mask overrides its shift's mask when HasAny accepts
            // it.
            return ShiftScheduleBounds.FromWorkShift(assignment.WorkShift, ResolveAssignmentMask(assignment));
        }

        var employee = await _employeeRepository.GetWithDetailsAsync(employeeId);
        var employeeShift = employee?.WorkShift;
        // An inactive employee shift is skipped, and the method falls through to null.
        if (employeeShift?.IsActive == true)
        {
            _logger.LogDebug(
                "Using Employee.WorkShift for {EmployeeId} on {Date} (assignment shift unavailable)",
                employeeId, shiftStartDate);
            // If an assignment exists but has no shift, its mask is still used.
            // ResolveAssignmentMask returns 0 in that case when the assignment's mask is rejected.
            return ShiftScheduleBounds.FromWorkShift(
                employeeShift,
                assignment is not null ? ResolveAssignmentMask(assignment) : employeeShift.WorkingDaysMask);
        }

        // Null tells ResolveForAttendanceDateAsync to try the prior day and then business hours.
        return null;
    }

    public async Task<(DateOnly ShiftStartDate, ShiftScheduleBounds Bounds)> ResolveForAttendanceDateAsync(
        Guid employeeId,
        DateOnly date)
    {
        var sameDay = await GetBoundsForShiftStartDateAsync(employeeId, date);
        if (sameDay is not null)
        {
            return (date, sameDay);
        }

        // For example, if nothing covers Tuesday and Monday's shift runs 22:00–06:00, Tuesday's
        // attendance is returned with Monday as the shift start.
        var priorDay = date.AddDays(-1);
        var priorBounds = await GetBoundsForShiftStartDateAsync(employeeId, priorDay);
        // A prior-day shift that is not overnight cannot reach into the date, so it is ignored.
        if (priorBounds is not null && priorBounds.IsOvernight)
        {
            return (priorDay, priorBounds);
        }

        // Business hours are used with the date itself as the shift start.
        var businessBounds = await ResolveBusinessHoursBoundsAsync(date);
        return (date, businessBounds);
    }

    public async Task<HashSet<DayOfWeek>> GetWorkingDaysForDateAsync(Guid employeeId, DateOnly date)
    {
        var assignment = await _shiftAssignmentRepository.GetCoveringDateAsync(employeeId, date);
        if (assignment is not null && WorkingDayMask.HasAny(assignment.WorkingDaysMask))
        {
            return WorkingDayMask.ToHashSet(assignment.WorkingDaysMask);
        }

        // Reached only when the assignment is missing or its mask was rejected by HasAny.
        if (assignment?.WorkShift is not null && WorkingDayMask.HasAny(assignment.WorkShift.WorkingDaysMask))
        {
            return WorkingDayMask.ToHashSet(assignment.WorkShift.WorkingDaysMask);
        }

        var employee = await _employeeRepository.GetWithDetailsAsync(employeeId);
        var employeeShift = employee?.WorkShift;
        if (employeeShift is not null && WorkingDayMask.HasAny(employeeShift.WorkingDaysMask))
        {
            return WorkingDayMask.ToHashSet(employeeShift.WorkingDaysMask);
        }

        var company = await _companyProfileRepository.GetAsync();
        // With no company profile, an empty list is passed to ResolveWorkingDays.
        var businessHours = company is not null
            ? await _companyProfileRepository.GetBusinessHoursAsync(company.Id)
            : [];

        return AttendancePeriodCalculator.ResolveWorkingDays(businessHours);
    }

    public Task<IReadOnlyList<ShiftAssignment>> GetAssignmentsOverlappingAsync(
        Guid employeeId,
        DateOnly from,
        DateOnly to)
    {
        // The cast only narrows the declared type. Reading t.Result rethrows a repository failure
        // wrapped in an AggregateException.
        return _shiftAssignmentRepository.GetOverlappingAsync(employeeId, from, to)
            .ContinueWith(t => (IReadOnlyList<ShiftAssignment>)t.Result);
    }

    private async Task<ShiftScheduleBounds> ResolveBusinessHoursBoundsAsync(DateOnly date)
    {
        var company = await _companyProfileRepository.GetAsync();
        if (company is null)
        {
            return ShiftScheduleBounds.EndOfDayFallback();
        }

        var businessHours = await _companyProfileRepository.GetBusinessHoursAsync(company.Id);
        // Only the first entry for that weekday marked as a working day is used. A missing entry,
        // or one without both times, gives the end-of-day fallback.
        var todayHours = businessHours.FirstOrDefault(b => b.DayOfWeek == date.DayOfWeek && b.IsWorkingDay);
        if (todayHours?.StartTime is null || todayHours.EndTime is null)
        {
            return ShiftScheduleBounds.EndOfDayFallback();
        }

        return ShiftScheduleBounds.FromBusinessHours(
            todayHours.StartTime.Value,
            todayHours.EndTime.Value);
    }

    private static int ResolveAssignmentMask(ShiftAssignment assignment)
    {
        if (WorkingDayMask.HasAny(assignment.WorkingDaysMask))
        {
            return assignment.WorkingDaysMask;
        }

        // Yields 0 when the assignment's mask is rejected and it has no shift.
        return assignment.WorkShift?.WorkingDaysMask ?? 0;
    }
}
