/*
 * Builds, refreshes and moves monthly timesheets through their workflow, and hands approved ones
 * to payroll. Generation walks active and probation employees, takes day counts and hours from the
 * attendance service summary, and sums late, overtime and early-departure minutes from attendance
 * logs after asking the service to recalculate them. Status changes go through a fixed transition
 * table. Sending to payroll first applies a shared set of blocking rules, then marks timesheets
 * and runs payroll inside one tenant transaction. A successful result is returned only after the
 * unit of work's SaveChangesAsync; unexpected exceptions are logged and rethrown rather than
 * turned into failure Results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Implementation of the timesheet service for monthly timesheet management.
/// </summary>
public class TimesheetService : ITimesheetService
{
    private readonly ITimesheetRepository _timesheetRepository;
    private readonly IAttendanceLogRepository _attendanceLogRepository;
    private readonly IAttendanceExceptionRepository _attendanceExceptionRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IAttendanceService _attendanceService;
    private readonly IPayrollService _payrollService;
    /// <summary>
    /// Used only by SendToPayrollAsync, to run the marking of timesheets and the payroll run as a
    /// single delegate.
    /// </summary>
    private readonly ITenantTransactionCoordinator _tenantTransactionCoordinator;
    private readonly ILogger<TimesheetService> _logger;
    /// <summary>
    /// SaveChangesAsync is called just before each successful return, after the repository calls
    /// for that operation.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public TimesheetService(
        ITimesheetRepository timesheetRepository,
        IAttendanceLogRepository attendanceLogRepository,
        IAttendanceExceptionRepository attendanceExceptionRepository,
        IEmployeeRepository employeeRepository,
        IAttendanceService attendanceService,
        IPayrollService payrollService,
        ITenantTransactionCoordinator tenantTransactionCoordinator,
        ILogger<TimesheetService> logger,
        IUnitOfWork unitOfWork)
    {
        _timesheetRepository = timesheetRepository;
        _attendanceLogRepository = attendanceLogRepository;
        _attendanceExceptionRepository = attendanceExceptionRepository;
        _employeeRepository = employeeRepository;
        _attendanceService = attendanceService;
        _payrollService = payrollService;
        _tenantTransactionCoordinator = tenantTransactionCoordinator;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Returns a failure Result for an empty or unknown ID instead of throwing; repository
    /// exceptions are logged and rethrown.
    /// </summary>
    public async Task<Result<TimesheetDto>> GetByIdAsync(Guid id)
    {
        _logger.LogInformation("Getting timesheet by ID: {TimesheetId}", id);

        if (id == Guid.Empty)
        {
            return Result<TimesheetDto>.Failure("Timesheet ID cannot be empty");
        }

        try
        {
            var timesheet = await _timesheetRepository.GetByIdAsync(id);
            if (timesheet == null)
            {
                return Result<TimesheetDto>.Failure($"Timesheet with ID '{id}' not found");
            }

            // The employee is loaded separately because MapToDto takes the name, code, picture,
            // department and position from it, not from the timesheet.
            var employee = await _employeeRepository.GetWithDetailsAsync(timesheet.EmployeeId);
            await _unitOfWork.SaveChangesAsync();
            return Result<TimesheetDto>.Success(MapToDto(timesheet, employee!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting timesheet: {TimesheetId}", id);
            throw;
        }
    }

    /// <summary>
    /// Filtering and paging happen in the repository; the page number, size and total are copied
    /// into a new PagedResult around the mapped items.
    /// </summary>
    public async Task<Result<PagedResult<TimesheetListDto>>> GetPagedAsync(TimesheetFilterDto filter)
    {
        _logger.LogInformation("Getting paged timesheets");

        try
        {
            var paged = await _timesheetRepository.GetPagedAsync(filter);

            // No employee is passed, so MapToListDto reads names from each timesheet's Employee
            // navigation, falling back to an empty name and null code, picture, department and
            // position when it is not loaded.
            var items = paged.Items.Select(t => MapToListDto(t!)).ToList();
            var result = new PagedResult<TimesheetListDto>(items, paged.TotalCount, paged.Page, paged.PageSize);

            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<TimesheetListDto>>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting paged timesheets");
            throw;
        }
    }

    /// <summary>
    /// The return value counts timesheets created or refreshed; employees skipped for a locked
    /// timesheet or a failed summary are not counted.
    /// </summary>
    public async Task<Result<int>> GenerateTimesheetsAsync(DateOnly periodStart, DateOnly periodEnd)
    {
        _logger.LogInformation("Generating timesheets for period {Start} to {End}", periodStart, periodEnd);

        // Checks run in order: the shared period rule, then the future check, then the length
        // limit, and the first one that fails is returned.
        var periodError = TimesheetPayrollPeriod.GetValidationError(periodStart, periodEnd);
        if (periodError is not null)
        {
            return Result<int>.Failure(periodError);
        }

        // Compared with today's UTC date, so a period ending today is allowed and one ending
        // tomorrow is not.
        if (periodEnd > DateOnly.FromDateTime(DateTime.UtcNow))
        {
            return Result<int>.Failure("Cannot generate timesheets for future periods");
        }

        // Both ends count: 1 to 31 January gives 31 days and passes, while 1 January to 1 February
        // gives 32 and fails.
        if (periodEnd.DayNumber - periodStart.DayNumber + 1 > 31)
        {
            return Result<int>.Failure("Period cannot exceed 31 days");
        }

        try
        {
            // Get active employees only (exclude terminated/inactive)
            var employees = await _employeeRepository.FindAsync(
                e => e.EmploymentStatus == EmploymentStatus.Active || e.EmploymentStatus == EmploymentStatus.Probation);
            
            int generatedCount = 0;

            // Employees are handled one at a time, each making several awaited calls.
            foreach (var employee in employees)
            {
                // Check if timesheet already exists for this employee/period
                var existing = await _timesheetRepository.GetByEmployeeAndPeriodAsync(employee.Id, periodStart, periodEnd);
                // Submitted, Approved and SentToPayroll timesheets are left untouched; Draft and
                // Rejected ones are recomputed in place below.
                if (existing is not null &&
                    (existing.Status == TimesheetStatus.Submitted ||
                     existing.Status == TimesheetStatus.Approved ||
                     existing.Status == TimesheetStatus.SentToPayroll))
                {
                    _logger.LogInformation(
                        "Skipping employee {EmployeeId}: timesheet is locked ({Status})",
                        employee.Id,
                        existing.Status);
                    continue;
                }

                // Get attendance data for this employee and period
                var summaryResult = await _attendanceService.GetEmployeeSummaryAsync(employee.Id, periodStart, periodEnd);
                // The success of this result is not checked; a null Data becomes an empty list,
                // which makes holidayDays zero.
                var logsResult = await _attendanceService.GetEmployeeLogsAsync(employee.Id, periodStart, periodEnd);

                // Only a failed or empty summary skips the employee.
                if (!summaryResult.IsSuccess || summaryResult.Data is null)
                {
                    _logger.LogWarning("Skipping timesheet for employee {EmployeeId}: {Error}", 
                        employee.Id, summaryResult.Error);
                    continue;
                }

                var summary = summaryResult.Data;
                var days = logsResult.Data ?? new List<EmployeeAttendanceDayDto>();

                // Runs before the logs are read, so the minute totals use the recalculated values,
                // while the summary and day list fetched above come from before it.
                await _attendanceService.RecalculateLateAndOvertimeForEmployeePeriodAsync(employee.Id, periodStart, periodEnd);
                var logs = await _attendanceLogRepository.GetByEmployeeAndDateRangeAsync(employee.Id, periodStart, periodEnd)
                    ?? new List<AttendanceLog>();
                var exceptions = await _attendanceExceptionRepository.GetByEmployeeAndDateRangeAsync(employee.Id, periodStart, periodEnd)
                    ?? new List<AttendanceException>();

                var lateMinutesTotal = logs.Sum(l => l.LateMinutes);
                var overtimeMinutesTotal = logs.Sum(l => l.OvertimeMinutes);
                var earlyMinutesTotal = logs.Sum(l => l.EarlyDepartureMinutes);
                // Counts pending missing-checkout exceptions, not distinct days, so two such
                // exceptions on one day count as 2; resolved ones are ignored.
                var missingCheckoutDays = exceptions.Count(x => x.ExceptionType == AttendanceExceptionType.MissingCheckout
                                                                && x.Status == AttendanceExceptionStatus.Pending);

                // Calculate metrics
                var totalWorkHours = summary.TotalHoursInPeriod;
                var presentDays = summary.PresentDays;
                var leaveDays = summary.LeaveDays;
                var unpaidLeaveDays = summary.UnpaidLeaveDays;
                var absentDays = summary.AbsentDays;
                var pendingDays = summary.PendingDays;

                // Matches the day kind as the exact, case-sensitive string "Holiday".
                int holidayDays = days.Count(d => d.DayKind == "Holiday");

                // Only the computed metrics are overwritten; approval fields, notes and the
                // rejection reason keep their values.
                if (existing is not null)
                {
                    // Update existing timesheet
                    existing.TotalWorkHours = Math.Round(totalWorkHours, 2);
                    // The decimal cast comes before the division so minutes are not truncated by
                    // integer division: 95 late minutes give 95 / 60 = 1.5833, rounded to 1.58
                    // hours.
                    existing.LateHours = Math.Round((decimal)lateMinutesTotal / 60, 2);
                    existing.OvertimeHours = Math.Round((decimal)overtimeMinutesTotal / 60, 2);
                    existing.EarlyDepartureHours = Math.Round((decimal)earlyMinutesTotal / 60, 2);
                    existing.PresentDays = presentDays;
                    existing.AbsentDays = absentDays;
                    existing.LeaveDays = leaveDays;
                    existing.UnpaidLeaveDays = unpaidLeaveDays;
                    existing.PendingDays = pendingDays;
                    existing.MissingCheckoutDays = missingCheckoutDays;
                    existing.HolidayDays = holidayDays;

                    // Reset status to Draft if it was rejected
                    if (existing.Status == TimesheetStatus.Rejected)
                    {
                        existing.Status = TimesheetStatus.Draft;
                    }

                    await _timesheetRepository.UpdateAsync(existing);
                }
                else
                {
                    // Create new timesheet
                    var timesheet = new Timesheet
                    {
                        EmployeeId = employee.Id,
                        PeriodStart = periodStart,
                        PeriodEnd = periodEnd,
                        TotalWorkHours = Math.Round(totalWorkHours, 2),
                        LateHours = Math.Round((decimal)lateMinutesTotal / 60, 2),
                        OvertimeHours = Math.Round((decimal)overtimeMinutesTotal / 60, 2),
                        EarlyDepartureHours = Math.Round((decimal)earlyMinutesTotal / 60, 2),
                        PresentDays = presentDays,
                        AbsentDays = absentDays,
                        LeaveDays = leaveDays,
                        UnpaidLeaveDays = unpaidLeaveDays,
                        PendingDays = pendingDays,
                        MissingCheckoutDays = missingCheckoutDays,
                        HolidayDays = holidayDays,
                        Status = TimesheetStatus.Draft
                    };

                    await _timesheetRepository.AddAsync(timesheet);
                }

                // Incremented for both the update and the create branch.
                generatedCount++;
            }

            _logger.LogInformation("Generated {Count} timesheets for period {Start} to {End}", 
                generatedCount, periodStart, periodEnd);

            // Called once after the loop; an exception inside the loop is rethrown before this
            // line is reached.
            await _unitOfWork.SaveChangesAsync();
            return Result<int>.Success(generatedCount);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error generating timesheets for period {Start} to {End}", periodStart, periodEnd);
            throw;
        }
    }

    /// <summary>
    /// Checks run in order: empty ID, missing reason for a rejection, unknown timesheet, then the
    /// transition table; only then are fields changed.
    /// </summary>
    public async Task<Result<TimesheetDto>> UpdateStatusAsync(UpdateTimesheetStatusDto dto)
    {
        _logger.LogInformation("Updating timesheet status: {TimesheetId} to {Status}", dto.Id, dto.Status);

        if (dto.Id == Guid.Empty)
        {
            return Result<TimesheetDto>.Failure("Timesheet ID cannot be empty");
        }

        // A reason is required only when the target is Rejected; whitespace counts as missing.
        if (dto.Status == TimesheetStatus.Rejected && string.IsNullOrWhiteSpace(dto.RejectionReason))
        {
            return Result<TimesheetDto>.Failure("Rejection reason is required");
        }

        try
        {
            var timesheet = await _timesheetRepository.GetByIdAsync(dto.Id);
            if (timesheet is null)
            {
                return Result<TimesheetDto>.Failure($"Timesheet with ID '{dto.Id}' not found");
            }

            // Validate valid status transitions
            var statusError = ValidateStatusTransition(timesheet.Status, dto.Status);
            if (statusError is not null)
            {
                return Result<TimesheetDto>.Failure(statusError);
            }

            timesheet.Status = dto.Status;
            // Overwritten on every transition, so a move to any other status with no reason sets
            // it to null.
            timesheet.RejectionReason = dto.RejectionReason;

            // Only the approval time is stamped here; ApprovedByUserId is not set in this method.
            if (dto.Status == TimesheetStatus.Approved)
            {
                timesheet.ApprovedAt = DateTime.UtcNow;
            }

            await _timesheetRepository.UpdateAsync(timesheet);

            var employee = await _employeeRepository.GetWithDetailsAsync(timesheet.EmployeeId);
            
            _logger.LogInformation("Timesheet status updated: {TimesheetId} to {Status}", dto.Id, dto.Status);
            await _unitOfWork.SaveChangesAsync();
            return Result<TimesheetDto>.Success(MapToDto(timesheet, employee!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating timesheet status: {TimesheetId}", dto.Id);
            throw;
        }
    }

    /// <summary>
    /// Reports whether a send is possible without changing anything; an invalid period still yields
    /// a Success whose DTO carries PeriodIsValid false and the error text.
    /// </summary>
    public async Task<Result<SendToPayrollEligibilityDto>> GetSendToPayrollEligibilityAsync(DateOnly periodStart, DateOnly periodEnd)
    {
        var periodError = TimesheetPayrollPeriod.GetValidationError(periodStart, periodEnd);
        if (periodError is not null)
        {
            await _unitOfWork.SaveChangesAsync();
            return Result<SendToPayrollEligibilityDto>.Success(
                new SendToPayrollEligibilityDto(false, periodError, 0, false, 0, 0, null));
        }

        try
        {
            // Passing null for the ID list applies the full bulk-send rules, including the
            // approval-count checks.
            var blockingReason = await GetSendToPayrollBlockingReasonAsync(periodStart, periodEnd, null);
            var approvedCount = await _timesheetRepository.CountApprovedForPeriodAsync(periodStart, periodEnd);
            var pendingExceptions = await _attendanceExceptionRepository.CountPendingForPeriodAsync(periodStart, periodEnd);
            // The counts are queried separately for display, whichever rule produced the blocking
            // reason.
            var unapprovedCount = await _timesheetRepository.CountNonApprovedForPeriodAsync(periodStart, periodEnd);

            // Sending needs both no blocking reason and at least one approved timesheet.
            var canSend = blockingReason is null && approvedCount > 0;

            await _unitOfWork.SaveChangesAsync();
            return Result<SendToPayrollEligibilityDto>.Success(new SendToPayrollEligibilityDto(
                PeriodIsValid: true,
                PeriodError: null,
                ApprovedCount: approvedCount,
                CanSend: canSend,
                PendingExceptionCount: pendingExceptions,
                UnapprovedTimesheetCount: unapprovedCount,
                BlockingReason: blockingReason));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking send-to-payroll eligibility");
            throw;
        }
    }

    /// <summary>
    /// A non-empty ID list limits the send to those timesheets; a null or empty list means a bulk
    /// send of the whole period under the stricter rules.
    /// </summary>
    public async Task<Result<int>> SendToPayrollAsync(SendToPayrollDto dto)
    {
        _logger.LogInformation("Sending timesheets to payroll for period {Start} to {End}", 
            dto.PeriodStart, dto.PeriodEnd);

        // Empty GUIDs are rejected only when an ID list is supplied.
        if (dto.TimesheetIds is { Count: > 0 } && dto.TimesheetIds.Any(id => id == Guid.Empty))
        {
            return Result<int>.Failure("Timesheet IDs cannot contain empty values");
        }

        var periodError = TimesheetPayrollPeriod.GetValidationError(dto.PeriodStart, dto.PeriodEnd);
        if (periodError is not null)
        {
            return Result<int>.Failure(periodError);
        }

        try
        {
            // An empty list is normalised to null so the blocking check and the approved-ID query
            // both treat it as a bulk send.
            var restrictToIds = dto.TimesheetIds is { Count: > 0 } ? dto.TimesheetIds : null;

            // The rules are checked before the transaction opens; a blocking reason comes back as
            // a failure Result, not an exception.
            var blockingReason = await GetSendToPayrollBlockingReasonAsync(
                dto.PeriodStart,
                dto.PeriodEnd,
                restrictToIds);

            if (blockingReason is not null)
            {
                return Result<int>.Failure(blockingReason);
            }

            int updated;
            try
            {
                updated = await _tenantTransactionCoordinator.ExecuteInTransactionAsync(async () =>
                {
                    // Approved IDs are read again inside the transaction so that only timesheets
                    // still approved at that point are marked.
                    var freshApprovedIds = await _timesheetRepository.GetApprovedTimesheetIdsAsync(
                        dto.PeriodStart,
                        dto.PeriodEnd,
                        restrictToIds);

                    if (freshApprovedIds.Count == 0)
                    {
                        // Failures inside the delegate are raised as InvalidOperationException, so
                        // it ends without returning a count.
                        throw new InvalidOperationException(
                            "No approved timesheets found. Only approved timesheets can be sent to payroll.");
                    }

                    // One timestamp is shared by every timesheet marked in this send.
                    var sentAt = DateTime.UtcNow;
                    var markedCount = await _timesheetRepository.MarkApprovedTimesheetsSentToPayrollAsync(
                        freshApprovedIds,
                        sentAt);

                    // The payroll run starts only after the timesheets are marked, inside the same
                    // delegate; its error text becomes the exception message.
                    var runResult = await _payrollService.EnsureRunAndProcessAfterTimesheetsSentAsync(
                        dto.PeriodStart,
                        dto.PeriodEnd);

                    if (!runResult.IsSuccess)
                    {
                        throw new InvalidOperationException(runResult.Error);
                    }

                    return markedCount;
                });
            }
            catch (InvalidOperationException)
            {
                // Rethrown unchanged; the outer handler logs and rethrows it too, so callers get
                // an exception, not a failure Result, when nothing is approved or the payroll run
                // fails.
                throw;
            }

            _logger.LogInformation("{Count} timesheets sent to payroll for period {Start} to {End}", 
                updated, dto.PeriodStart, dto.PeriodEnd);
            await _unitOfWork.SaveChangesAsync();

            return Result<int>.Success(updated);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error sending timesheets to payroll");
            throw;
        }
    }

    /// <summary>
    /// Only checks that start is not after end; the shared period rule and the future check used
    /// elsewhere do not apply to summaries.
    /// </summary>
    public async Task<Result<TimesheetSummaryDto>> GetSummaryAsync(DateOnly periodStart, DateOnly periodEnd)
    {
        _logger.LogInformation("Getting timesheet summary for period {Start} to {End}", periodStart, periodEnd);

        if (periodStart > periodEnd)
        {
            return Result<TimesheetSummaryDto>.Failure("Period start must be before or equal to period end");
        }

        try
        {
            // The repository does the aggregation; the tuple is passed to the DTO in the same
            // order.
            var (totalWorkHours, totalLateHours, totalOvertimeHours, missedAttendanceDays, pendingApprovalCount) =
                await _timesheetRepository.GetPeriodSummaryAsync(periodStart, periodEnd);

            var summary = new TimesheetSummaryDto(
                totalWorkHours, 
                totalLateHours, 
                totalOvertimeHours, 
                missedAttendanceDays, 
                pendingApprovalCount);

            await _unitOfWork.SaveChangesAsync();
            return Result<TimesheetSummaryDto>.Success(summary);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting timesheet summary");
            throw;
        }
    }

    /// <summary>
    /// Returns the first rule that blocks a send, or null. Pending attendance exceptions,
    /// timesheets with PendingDays and timesheets with MissingCheckoutDays are checked across the
    /// whole period, even when specific IDs are given; the approval-count rules apply only to a
    /// bulk send.
    /// </summary>
    private async Task<string?> GetSendToPayrollBlockingReasonAsync(
        DateOnly periodStart,
        DateOnly periodEnd,
        IReadOnlyList<Guid>? restrictToIds)
    {
        var pendingExceptions = await _attendanceExceptionRepository.CountPendingForPeriodAsync(periodStart, periodEnd);
        if (pendingExceptions > 0)
        {
            return $"{pendingExceptions} pending attendance exception(s) must be resolved before sending to payroll.";
        }

        var periodTimesheets = await _timesheetRepository.GetByPeriodAsync(periodStart, periodEnd);

        var withPending = periodTimesheets.Count(t => t.PendingDays > 0);
        if (withPending > 0)
        {
            return
                $"{withPending} timesheet(s) still have PendingDays. Wait until shifts end or resolve attendance before sending to payroll.";
        }

        var withMissingCheckout = periodTimesheets.Count(t => t.MissingCheckoutDays > 0);
        if (withMissingCheckout > 0)
        {
            return
                $"{withMissingCheckout} timesheet(s) have {nameof(Timesheet.MissingCheckoutDays)}. Correct missing check-outs before sending to payroll.";
        }

        // A restricted send skips the approval-count rules; the transaction then marks only the
        // approved timesheets among the given IDs.
        if (restrictToIds is { Count: > 0 })
        {
            return null;
        }

        var activeEmployees = await _employeeRepository.FindAsync(e =>
            e.EmploymentStatus == EmploymentStatus.Active ||
            e.EmploymentStatus == EmploymentStatus.Probation);

        var approvedCount = await _timesheetRepository.CountApprovedForPeriodAsync(periodStart, periodEnd);

        if (approvedCount == 0)
        {
            return "No approved timesheets found for this period.";
        }

        // With 10 active or probation employees and 8 approved timesheets this returns "Approved:
        // 8, expected: 10".
        if (approvedCount < activeEmployees.Count)
        {
            return
                $"All active employees must have approved timesheets before bulk send. " +
                $"Approved: {approvedCount}, expected: {activeEmployees.Count}.";
        }

        // Even when approvals cover every active employee, any remaining non-approved timesheet
        // for the period still blocks a bulk send.
        var nonApprovedCount = await _timesheetRepository.CountNonApprovedForPeriodAsync(periodStart, periodEnd);
        if (nonApprovedCount > 0)
        {
            return $"{nonApprovedCount} timesheet(s) are still draft, submitted, or rejected for this period.";
        }

        return null;
    }

    /// <summary>
    /// Returns an error message or null. SentToPayroll is final and gets its own message before the
    /// table lookup. Draft may go straight to Approved, Approved can only go on to SentToPayroll,
    /// and no status lists itself, so setting the current status again is rejected.
    /// </summary>
    private static string? ValidateStatusTransition(TimesheetStatus current, TimesheetStatus target)
    {
        // Define valid transitions
        var validTransitions = new Dictionary<TimesheetStatus, TimesheetStatus[]>
        {
            [TimesheetStatus.Draft] = [TimesheetStatus.Submitted, TimesheetStatus.Approved],
            [TimesheetStatus.Submitted] = [TimesheetStatus.Approved, TimesheetStatus.Rejected],
            [TimesheetStatus.Rejected] = [TimesheetStatus.Draft, TimesheetStatus.Submitted],
            [TimesheetStatus.Approved] = [TimesheetStatus.SentToPayroll]
        };

        if (current == TimesheetStatus.SentToPayroll)
        {
            return "Timesheets already sent to payroll cannot be modified";
        }

        if (!validTransitions.TryGetValue(current, out var allowed) || !allowed.Contains(target))
        {
            return $"Invalid status transition from '{current}' to '{target}'";
        }

        return null;
    }

    /// <summary>
    /// The employee must be non-null, while department and position may be missing. Status is given
    /// both as the enum and as its name, and the two percentages are read from the entity, not
    /// computed here.
    /// </summary>
    private static TimesheetDto MapToDto(Timesheet ts, Employee employee) => new(
        ts.Id,
        ts.EmployeeId,
        employee.FullName,
        employee.EmployeeCode,
        employee.ProfilePictureUrl,
        employee.Department?.Name,
        employee.Position?.Title,
        ts.PeriodStart,
        ts.PeriodEnd,
        ts.TotalWorkHours,
        ts.LateHours,
        ts.OvertimeHours,
        ts.PresentDays,
        ts.AbsentDays,
        ts.LeaveDays,
        ts.HolidayDays,
        ts.PendingDays,
        ts.EarlyDepartureHours,
        ts.MissingCheckoutDays,
        ts.UnpaidLeaveDays,
        ts.AttendancePercentage,
        ts.LatePercentage,
        ts.Status,
        ts.Status.ToString(),
        ts.ApprovedByUserId,
        ts.ApprovedAt,
        ts.RejectionReason,
        ts.SentToPayrollAt,
        ts.Notes,
        ts.CreatedAt,
        ts.UpdatedAt);

    /// <summary>
    /// An explicit employee takes precedence over the timesheet's Employee navigation; with
    /// neither, the name is an empty string and the other employee fields are null.
    /// </summary>
    private static TimesheetListDto MapToListDto(Timesheet ts, Employee? employee = null) => new(
        ts.Id,
        ts.EmployeeId,
        employee?.FullName ?? ts.Employee?.FullName ?? string.Empty,
        employee?.EmployeeCode ?? ts.Employee?.EmployeeCode,
        employee?.ProfilePictureUrl ?? ts.Employee?.ProfilePictureUrl,
        employee?.Department?.Name ?? ts.Employee?.Department?.Name,
        employee?.Position?.Title ?? ts.Employee?.Position?.Title,
        ts.TotalWorkHours,
        ts.LateHours,
        ts.LatePercentage,
        ts.OvertimeHours,
        ts.PresentDays,
        ts.AbsentDays,
        ts.Status,
        ts.Status.ToString());
}
