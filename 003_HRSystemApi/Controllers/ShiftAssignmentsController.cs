/*
 * Handles one employee's shift history under api/work-shifts/employees/{employeeId}. Assign checks
 * that the employee exists and that any named shift exists and is active. It then picks a change
 * date, refuses a date before the open assignment began, applies the change through
 * ShiftAssignmentService and answers with the whole history. The reads ask IEffectiveShiftResolver
 * for the history, the shift in effect on a date, its bounds or its working days. The records at
 * the end are the request and response shapes used here.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Interfaces;
using HRSystem.Application.Services;
using HRSystem.Domain.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// An employee's shift: assigning or clearing it from a date (the dated assignment history), and
/// the shift, bounds and working days in effect on a date.
/// </summary>
[Route("api/work-shifts/employees/{employeeId:guid}")]
[Authorize]
[RequireModule("WorkShifts")]
public class ShiftAssignmentsController : ApiControllerBase
{
    /// <summary>
    /// Injected as the concrete service class. It supplies the default change date and applies the
    /// change.
    /// </summary>
    private readonly ShiftAssignmentService _assignments;
    private readonly IEffectiveShiftResolver _resolver;
    private readonly IEmployeeRepository _employees;
    private readonly IWorkShiftService _shifts;
    /// <summary>
    /// Read only to find the open assignment, which bounds how early a change may be dated.
    /// </summary>
    private readonly IShiftAssignmentRepository _history;

    public ShiftAssignmentsController(ShiftAssignmentService assignments, IEffectiveShiftResolver resolver,
        IEmployeeRepository employees, IWorkShiftService shifts, IShiftAssignmentRepository history)
    {
        _assignments = assignments;
        _resolver = resolver;
        _employees = employees;
        _shifts = shifts;
        _history = history;
    }

    /// <summary>Assigns the shift (or clears it with a null shift) from the date, by default the tenant's today.</summary>
    [HttpPut("assignment")]
    [RequirePermission("WorkShifts", "Update")]
    public async Task<ActionResult<List<ShiftAssignmentDto>>> Assign(Guid employeeId, AssignWorkShiftRequest request)
    {
        var employee = await _employees.GetByIdAsync(employeeId);
        if (employee is null)
            return Failure($"Employee with ID '{employeeId}' not found");
        // A null WorkShiftId means clearing the shift, so the existence and active checks run only
        // when an id is given.
        if (request.WorkShiftId is { } shiftId)
        {
            var shift = await _shifts.GetByIdAsync(shiftId);
            // The shift service's error, error list and code are passed through unchanged.
            if (!shift.IsSuccess)
                return Failure(shift.Error, shift.Errors, shift.ErrorCode);
            if (!shift.Data!.IsActive)
                return Failure($"Shift '{shift.Data.Name}' is inactive and cannot be assigned");
        }

        // An explicit EffectiveFrom wins; otherwise the service chooses the date.
        var changeDate = request.EffectiveFrom ?? await _assignments.GetChangeDateAsync();
        // If the open assignment began on day D, a change dated D or later passes and one dated
        // the day before D is refused. With no open assignment, any date passes this check.
        if (await _history.GetOpenAssignmentAsync(employeeId) is { } open && changeDate < open.EffectiveFrom)
            return Failure($"The change date must be on or after {open.EffectiveFrom:yyyy-MM-dd}, when the current shift started");
        await _assignments.ApplyWorkShiftChangeAsync(employee, request.WorkShiftId, changeDate);
        // Answers with the full history, from MinValue to MaxValue, so the caller sees every row
        // after the change, not only the new one.
        return await History(employeeId, DateOnly.MinValue, DateOnly.MaxValue);
    }

    /// <summary>
    /// Missing bounds widen to the smallest and largest DateOnly, so a request with no query values
    /// returns the whole history.
    /// </summary>
    [HttpGet("assignments")]
    [RequirePermission("WorkShifts", "View")]
    public Task<List<ShiftAssignmentDto>> GetAssignments(Guid employeeId, [FromQuery] DateOnly? from, [FromQuery] DateOnly? to) =>
        History(employeeId, from ?? DateOnly.MinValue, to ?? DateOnly.MaxValue);

    [HttpGet("effective")]
    [RequirePermission("WorkShifts", "View")]
    public async Task<ActionResult<EffectiveShiftDto>> GetEffective(Guid employeeId, [FromQuery] DateOnly date)
    {
        // The resolver returns a pair: the start date of the shift that the attendance date
        // belongs to, and that shift's bounds.
        var (shiftStartDate, bounds) = await _resolver.ResolveForAttendanceDateAsync(employeeId, date);
        return Ok(new EffectiveShiftDto(shiftStartDate, bounds));
    }

    /// <summary>
    /// May answer 200 with a null body when the resolver finds no bounds for that start date; the
    /// nullable return type allows it.
    /// </summary>
    [HttpGet("bounds")]
    [RequirePermission("WorkShifts", "View")]
    public async Task<ActionResult<ShiftScheduleBounds?>> GetBounds(Guid employeeId, [FromQuery] DateOnly shiftStartDate) =>
        Ok(await _resolver.GetBoundsForShiftStartDateAsync(employeeId, shiftStartDate));

    /// <summary>
    /// Order() sorts by the enum value, so Sunday (0) comes first and Saturday (6) last, whatever
    /// order the resolver used.
    /// </summary>
    [HttpGet("working-days")]
    [RequirePermission("WorkShifts", "View")]
    public async Task<ActionResult<List<DayOfWeek>>> GetWorkingDays(Guid employeeId, [FromQuery] DateOnly date) =>
        Ok((await _resolver.GetWorkingDaysForDateAsync(employeeId, date)).Order().ToList());

    /// <summary>
    /// Shared by Assign and GetAssignments. Each assignment overlapping the range becomes one
    /// ShiftAssignmentDto.
    /// </summary>
    private async Task<List<ShiftAssignmentDto>> History(Guid employeeId, DateOnly from, DateOnly to) =>
        (await _resolver.GetAssignmentsOverlappingAsync(employeeId, from, to)).Select(ShiftAssignmentDto.From).ToList();
}

/// <summary>
/// A null WorkShiftId asks to clear the shift, and EffectiveFrom may be left out of the body.
/// </summary>
public record AssignWorkShiftRequest(Guid? WorkShiftId, DateOnly? EffectiveFrom = null);

public record ShiftAssignmentDto(Guid Id, Guid EmployeeId, Guid WorkShiftId, string? WorkShiftName,
    DateOnly EffectiveFrom, DateOnly? EffectiveTo, int WorkingDaysMask)
{
    /// <summary>
    /// WorkShiftName is null whenever the assignment's WorkShift navigation is null.
    /// WorkingDaysMask is copied as the raw int.
    /// </summary>
    public static ShiftAssignmentDto From(ShiftAssignment a) =>
        new(a.Id, a.EmployeeId, a.WorkShiftId, a.WorkShift?.Name, a.EffectiveFrom, a.EffectiveTo, a.WorkingDaysMask);
}

public record EffectiveShiftDto(DateOnly ShiftStartDate, ShiftScheduleBounds Bounds);
