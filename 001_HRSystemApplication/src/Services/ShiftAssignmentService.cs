using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Services;

/// <summary>
/// Maintains the shift-assignment history for employees.
/// </summary>
public class ShiftAssignmentService
{
    private readonly IShiftAssignmentRepository _shiftAssignmentRepository;
    private readonly IWorkShiftRepository _workShiftRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly ITenantClock _tenantClock;

    public ShiftAssignmentService(
        IShiftAssignmentRepository shiftAssignmentRepository,
        IWorkShiftRepository workShiftRepository,
        IEmployeeRepository employeeRepository,
        ITenantClock tenantClock)
    {
        _shiftAssignmentRepository = shiftAssignmentRepository;
        _workShiftRepository = workShiftRepository;
        _employeeRepository = employeeRepository;
        _tenantClock = tenantClock;
    }

    /// <summary>
    /// Records a shift change for an employee: the currently open
    /// assignment (if any) is closed at <paramref name="changeDate"/>
    /// minus one day (or replaced or removed if it opened on the same day),
    /// and a new open assignment for
    /// <paramref name="newWorkShiftId"/> starts at
    /// <paramref name="changeDate"/>. The employee's own
    /// <see cref="Employee.WorkShiftId"/> is updated to the new shift, or
    /// cleared if <paramref name="newWorkShiftId"/> is <c>null</c>.
    /// </summary>
    public async Task ApplyWorkShiftChangeAsync(Employee employee, Guid? newWorkShiftId, DateOnly changeDate)
    {
        var current = await _shiftAssignmentRepository.GetOpenAssignmentAsync(employee.Id);

        // When the open assignment already has the requested shift (or there is none and null is
        // requested), history is left alone and only the employee row is re-synced, so repeating a
        // call adds no duplicate rows.
        if (current?.WorkShiftId == newWorkShiftId)
        {
            employee.WorkShiftId = newWorkShiftId;
            await _employeeRepository.UpdateAsync(employee);
            return;
        }

        // The mask is resolved once before any write, so the replace and open paths store the same
        // value; an unknown shift id yields 0.
        var workingDaysMask = await ResolveWorkingDaysMaskAsync(newWorkShiftId);

        if (current != null)
        {
            // Closing at changeDate minus one day would put EffectiveTo before EffectiveFrom
            // (opened 3 March, changed 3 March, closed 2 March), so the same-day row is edited or
            // deleted instead.
            if (current.EffectiveFrom == changeDate)
            {
                if (newWorkShiftId == null)
                {
                    await _shiftAssignmentRepository.DeleteAsync(current.Id);
                }
                else
                {
                    current.WorkShiftId = newWorkShiftId.Value;
                    current.WorkingDaysMask = workingDaysMask;
                    await _shiftAssignmentRepository.UpdateAsync(current);
                }
            }
            else
            {
                // Closing the day before keeps the ranges from overlapping: a change on 10 June
                // closes the old row on 9 June and the new one starts on 10 June.
                current.EffectiveTo = changeDate.AddDays(-1);
                await _shiftAssignmentRepository.UpdateAsync(current);

                if (newWorkShiftId != null)
                {
                    await OpenAssignmentAsync(employee.Id, newWorkShiftId.Value, changeDate, workingDaysMask);
                }
            }
        }
        else
        {
            if (newWorkShiftId != null)
            {
                await OpenAssignmentAsync(employee.Id, newWorkShiftId.Value, changeDate, workingDaysMask);
            }
        }

        // The employee row is written last, after the history, and mirrors the requested shift
        // even when that is null.
        employee.WorkShiftId = newWorkShiftId;
        await _employeeRepository.UpdateAsync(employee);
    }

    /// <summary>The current local date in the tenant's timezone.</summary>
    public Task<DateOnly> GetChangeDateAsync() => _tenantClock.GetLocalTodayAsync();

    private async Task OpenAssignmentAsync(Guid employeeId, Guid workShiftId, DateOnly effectiveFrom, int workingDaysMask)
    {
        await _shiftAssignmentRepository.AddAsync(new ShiftAssignment
        {
            EmployeeId = employeeId,
            WorkShiftId = workShiftId,
            EffectiveFrom = effectiveFrom,
            EffectiveTo = null,
            WorkingDaysMask = workingDaysMask
        });
    }

    /// <summary>
    /// Resolves the weekly working-days mask to persist alongside a
    /// shift assignment: the shift's own mask, or 0 when there is no
    /// shift or it cannot be found.
    /// </summary>
    private async Task<int> ResolveWorkingDaysMaskAsync(Guid? workShiftId)
    {
        if (workShiftId == null)
        {
            return 0;
        }

        var shift = await _workShiftRepository.GetByIdAsync(workShiftId.Value);
        return shift?.WorkingDaysMask ?? 0;
    }
}
