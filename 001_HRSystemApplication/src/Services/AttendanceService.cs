/*
 * Records employee attendance as punch rows, one or more per employee per day, and keeps each
 * row's stored lateness and overtime current. It also builds per-day status views for a weekly
 * dashboard and for employee summaries, and manages attendance exceptions for missing punches,
 * duplicate entries and overlapping logs. Writes go through a repository first. Then
 * CalculateLateAndOvertimeForDateAsync rescores every row of the affected employee-day with the
 * shared punch calculator, a notification is sent, and the unit of work's SaveChangesAsync runs
 * just before a successful result is returned. Read views feed logs, shift bounds, working days,
 * holidays and approved leave into AttendancePeriodCalculator.Build, which classifies each date.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using LeaveRequestStatus = HRSystem.Domain.Enums.LeaveRequestStatus;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Holds only the injected collaborators and two constants, and keeps no state of its own between
/// calls.
/// </summary>
public class AttendanceService : IAttendanceService
{
    private readonly IAttendanceLogRepository _attendanceLogRepository;
    private readonly IAttendanceExceptionRepository _attendanceExceptionRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IHolidayRepository _holidayRepository;
    private readonly ICompanyProfileRepository _companyProfileRepository;
    private readonly ILeaveRequestRepository _leaveRequestRepository;
    /// <summary>
    /// Supplies the shift bounds and working days in effect for an employee on a given date. The
    /// rescoring, dashboard, period and missing-punch paths all read shifts through it.
    /// </summary>
    private readonly IEffectiveShiftResolver _effectiveShiftResolver;
    /// <summary>
    /// Source of the tenant-local date and time of day. It is used for future-date checks, for the
    /// dashboard's default date and for deciding whether a shift has ended.
    /// </summary>
    private readonly ITenantClock _tenantClock;
    private readonly INotificationService _notificationService;
    private readonly ILogger<AttendanceService> _logger;
    /// <summary>
    /// Its SaveChangesAsync is the final step of every successful path in this class. Failure
    /// results return before it is reached.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>
    /// Upper limit on the span from check-in to check-out in ValidateAttendanceLogAsync. The test
    /// is strictly greater-than, so a span of exactly 24 hours passes.
    /// </summary>
    private const int MAX_HOURS_PER_DAY = 24;
    /// <summary>
    /// Window used by IsDuplicateEntry: check-ins from different sources that are at most this many
    /// minutes apart count as duplicates. For example, 08:00 and 08:05 match, while 08:00 and 08:06
    /// do not.
    /// </summary>
    private const int DUPLICATE_THRESHOLD_MINUTES = 5;

    /// <summary>
    /// Stores each injected collaborator as given.
    /// </summary>
    public AttendanceService(
        IAttendanceLogRepository attendanceLogRepository,
        IAttendanceExceptionRepository attendanceExceptionRepository,
        IEmployeeRepository employeeRepository,
        IHolidayRepository holidayRepository,
        ICompanyProfileRepository companyProfileRepository,
        ILeaveRequestRepository leaveRequestRepository,
        IEffectiveShiftResolver effectiveShiftResolver,
        ITenantClock tenantClock,
        INotificationService notificationService,
        ILogger<AttendanceService> logger,
        IUnitOfWork unitOfWork)
    {
        _attendanceLogRepository = attendanceLogRepository;
        _attendanceExceptionRepository = attendanceExceptionRepository;
        _employeeRepository = employeeRepository;
        _holidayRepository = holidayRepository;
        _companyProfileRepository = companyProfileRepository;
        _leaveRequestRepository = leaveRequestRepository;
        _effectiveShiftResolver = effectiveShiftResolver;
        _tenantClock = tenantClock;
        _notificationService = notificationService;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    #region Attendance Log Methods

    /// <summary>
    /// An empty id is rejected before any repository call. A missing log gives a failure result
    /// rather than an exception. The employee is loaded with details because MapToLogDto reads the
    /// name, code, picture, department and position from it.
    /// </summary>
    public async Task<Result<AttendanceLogDto>> GetLogByIdAsync(Guid id)
    {
        _logger.LogInformation("Getting attendance log by ID: {LogId}", id);

        if (id == Guid.Empty)
        {
            return Result<AttendanceLogDto>.Failure("Attendance log ID cannot be empty");
        }

        try
        {
            var log = await _attendanceLogRepository.GetByIdAsync(id);

            if (log == null)
            {
                return Result<AttendanceLogDto>.Failure($"Attendance log with ID '{id}' not found");
            }

            var employee = await _employeeRepository.GetWithDetailsAsync(log.EmployeeId);

            // Runs on this read path too, just like the other successful returns in the class.
            await _unitOfWork.SaveChangesAsync();
            return Result<AttendanceLogDto>.Success(MapToLogDto(log, employee!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting attendance log: {LogId}", id);
            throw;
        }
    }

    /// <summary>
    /// The filter goes to the repository unchanged. Paging, sorting and filtering all happen there,
    /// and this method only maps the returned page.
    /// </summary>
    public async Task<Result<PagedResult<AttendanceLogListDto>>> GetLogsPagedAsync(AttendanceLogFilterDto filter)
    {
        _logger.LogInformation("Getting paged attendance logs");

        try
        {
            var pagedLogs = await _attendanceLogRepository.GetPagedAsync(filter);

            // Employee is already eagerly loaded via Include in the repository layer,
            // so we don't need to re-fetch all employees in memory. Map directly from
            // the log's navigation property which includes Department, Position, etc.
            var dtos = pagedLogs.Items.Select(l => MapToLogListDto(l)).ToList();

            // TotalCount, Page and PageSize are copied from the repository result, so mapping
            // changes only the item type and never the paging figures.
            var result = new PagedResult<AttendanceLogListDto>(
                dtos,
                pagedLogs.TotalCount,
                pagedLogs.Page,
                pagedLogs.PageSize);

            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<AttendanceLogListDto>>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting paged attendance logs");
            throw;
        }
    }

    /// <summary>
    /// Validation runs first, then the rule that at least one time is present. If the day already
    /// has rows, the request goes to MergeOrAddSegmentAsync. Otherwise the first row of the day is
    /// created here, rescored and announced. Because of this order, a request with no times and an
    /// unknown employee reports the validation errors, not the missing-time error.
    /// </summary>
    public async Task<Result<AttendanceLogDto>> CreateLogAsync(CreateAttendanceLogDto dto)
    {
        _logger.LogInformation("Creating attendance log for employee {EmployeeId} on {Date}",
            dto.EmployeeId, dto.Date);

        var validationErrors = await ValidateAttendanceLogAsync(dto.EmployeeId, dto.Date, dto.CheckInTime, dto.CheckOutTime);
        if (validationErrors.Count > 0)
        {
            return Result<AttendanceLogDto>.Failure(validationErrors);
        }

        if (!dto.CheckInTime.HasValue && !dto.CheckOutTime.HasValue)
        {
            return Result<AttendanceLogDto>.Failure("Check-in or check-out time is required");
        }

        try
        {
            // A null result from the repository is turned into an empty list, so the Count check
            // below never sees null.
            var existingLogs = await _attendanceLogRepository.GetTrackedByEmployeeAndDateAsync(dto.EmployeeId, dto.Date) ?? new List<AttendanceLog>();

            // Any existing row for the same employee and date sends the request down the merge
            // path. Only the first row of a day is built in this method.
            if (existingLogs.Count > 0)
            {
                return await MergeOrAddSegmentAsync(existingLogs, dto);
            }

            var log = new AttendanceLog
            {
                EmployeeId = dto.EmployeeId,
                Date = dto.Date,
                CheckInTime = dto.CheckInTime,
                CheckOutTime = dto.CheckOutTime,
                Status = dto.Status,
                Source = dto.Source,
                Notes = dto.Notes
            };

            // The returned entity is passed to rescoring as ensureIncluded, so the day is scored
            // with this row even if the day query does not return it yet.
            var savedLog = await _attendanceLogRepository.AddAsync(log);

            await CalculateLateAndOvertimeForDateAsync(savedLog.EmployeeId, savedLog.Date, savedLog);

            var employee = await _employeeRepository.GetWithDetailsAsync(savedLog.EmployeeId);

            _logger.LogInformation("Attendance log created: {LogId} for employee {EmployeeId}",
                savedLog.Id, savedLog.EmployeeId);

            await NotifyAsync("Attendance Log Created",
                $"Attendance log for {employee!.FullName} on {savedLog.Date:yyyy-MM-dd} has been created.",
                NotificationType.Attendance, savedLog.Id, nameof(AttendanceLog));

            await _unitOfWork.SaveChangesAsync();
            return Result<AttendanceLogDto>.Success(MapToLogDto(savedLog, employee!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating attendance log for employee {EmployeeId}", dto.EmployeeId);
            throw;
        }
    }

    /// <summary>
    /// Adds a punch segment or closes an open check-in for the same employee+day (matches payroll merge-by-day).
    /// </summary>
    private async Task<Result<AttendanceLogDto>> MergeOrAddSegmentAsync(
        List<AttendanceLog> existingLogs,
        CreateAttendanceLogDto dto)
    {
        // The caller guarantees that at least one time is set, which leaves three cases: check-in
        // only, check-out only, or both. For example, with an open row that has check-in 08:00 and
        // no check-out, a 12:00 check-out closes that row, while a 13:00 check-in is rejected
        // until the open row is closed.
        var isCheckInOnly = dto.CheckInTime.HasValue && !dto.CheckOutTime.HasValue;
        var isCheckOutOnly = !dto.CheckInTime.HasValue && dto.CheckOutTime.HasValue;

        // Only the first open row is used if more than one exists. The other branches never create
        // a second open row while one is open.
        var openLog = existingLogs.FirstOrDefault(l => l.CheckInTime.HasValue && !l.CheckOutTime.HasValue);

        if (isCheckInOnly)
        {
            if (openLog != null)
            {
                return Result<AttendanceLogDto>.Failure(
                    "Employee has an open check-in for this date. Check out before starting a new segment.");
            }

            return await AddSegmentLogAsync(dto);
        }

        if (isCheckOutOnly)
        {
            if (openLog == null)
            {
                return Result<AttendanceLogDto>.Failure(
                    "Cannot check out before checking in. Add check-in first for this date.");
            }

            // The check-out must be strictly later than the open check-in. A check-in of 08:00
            // with a check-out of 08:00 is rejected.
            if (dto.CheckOutTime!.Value <= openLog.CheckInTime!.Value)
            {
                return Result<AttendanceLogDto>.Failure("Check-out time must be after check-in time");
            }

            openLog.CheckOutTime = dto.CheckOutTime;
            // New notes are appended after a "; " separator. For example, "bus delay" plus "left
            // for clinic" becomes "bus delay; left for clinic". Blank incoming notes leave the
            // stored notes as they are.
            if (!string.IsNullOrWhiteSpace(dto.Notes))
            {
                openLog.Notes = string.IsNullOrWhiteSpace(openLog.Notes)
                    ? dto.Notes
                    : openLog.Notes + "; " + dto.Notes;
            }

            // openLog is already a stored row of this day, so rescoring is given no ensureIncluded
            // argument. UpdateAsync follows so the new check-out and the recalculated figures are
            // both written.
            await CalculateLateAndOvertimeForDateAsync(openLog.EmployeeId, openLog.Date);
            await _attendanceLogRepository.UpdateAsync(openLog);

            var empClose = await _employeeRepository.GetWithDetailsAsync(openLog.EmployeeId);
            await _unitOfWork.SaveChangesAsync();
            return Result<AttendanceLogDto>.Success(MapToLogDto(openLog, empClose!));
        }

        // Reaching this line means both times are set, because the no-time case was rejected by
        // the caller and the two one-sided cases have already returned. This is why the
        // null-forgiving operators hold here.
        if (dto.CheckOutTime!.Value <= dto.CheckInTime!.Value)
        {
            return Result<AttendanceLogDto>.Failure("Check-out time must be after check-in time");
        }

        // A complete in/out segment cannot be added while a check-in is still open for the day.
        if (openLog != null)
        {
            return Result<AttendanceLogDto>.Failure(
                "Employee has an open check-in for this date. Complete or close it before adding a full segment.");
        }

        return await AddSegmentLogAsync(dto);
    }

    /// <summary>
    /// Builds a new row from the request and adds it. It then rescores the whole day with the new
    /// row passed as ensureIncluded, so the lateness and overtime of earlier segments are
    /// recomputed together with the new one. This path sends no notification, unlike the first row
    /// of a day in CreateLogAsync.
    /// </summary>
    private async Task<Result<AttendanceLogDto>> AddSegmentLogAsync(CreateAttendanceLogDto dto)
    {
        var log = new AttendanceLog
        {
            EmployeeId = dto.EmployeeId,
            Date = dto.Date,
            CheckInTime = dto.CheckInTime,
            CheckOutTime = dto.CheckOutTime,
            Status = dto.Status,
            Source = dto.Source,
            Notes = dto.Notes
        };

        await _attendanceLogRepository.AddAsync(log);
        await CalculateLateAndOvertimeForDateAsync(log.EmployeeId, log.Date, log);

        var employee = await _employeeRepository.GetWithDetailsAsync(log.EmployeeId);
        await _unitOfWork.SaveChangesAsync();
        return Result<AttendanceLogDto>.Success(MapToLogDto(log, employee!));
    }

    /// <summary>
    /// Primary row for one calendar day: prefer an open check-in without checkout.
    /// </summary>
    private static AttendanceLog? PickPrimaryDayLog(List<AttendanceLog> logs)
    {
        if (logs.Count == 0)
        {
            return null;
        }

        // The fallback order is an open check-in, then any row with a check-in, then the first
        // row. For rows [out-only 17:00, 08:00–12:00], the second row is picked. The method
        // returns null only for an empty list.
        return logs.FirstOrDefault(l => l.CheckInTime.HasValue && !l.CheckOutTime.HasValue)
            ?? logs.FirstOrDefault(l => l.CheckInTime.HasValue)
            ?? logs[0];
    }

    /// <summary>
    /// Collapses multiple punch rows for the same employee/day into one representative log (earliest check-in, latest check-out).
    /// </summary>
    private static AttendanceLog CollapseDayLogs(List<AttendanceLog> dayLogs)
    {
        // Expects a non-empty list, because an empty one makes primary null. The chosen row is
        // changed in place and its own times are overwritten, while the other rows stay untouched.
        var primary = PickPrimaryDayLog(dayLogs)!;

        if (dayLogs.Count == 1)
        {
            return primary;
        }

        var ins = dayLogs.Where(l => l.CheckInTime.HasValue).Select(l => l.CheckInTime!.Value).ToList();
        var outs = dayLogs.Where(l => l.CheckOutTime.HasValue).Select(l => l.CheckOutTime!.Value).ToList();
        // For rows 08:00–12:00 and 13:00–17:30, neither is open, so the first row with a check-in
        // is chosen and becomes 08:00–17:30. A side with no values on any row becomes null.
        primary.CheckInTime = ins.Count > 0 ? ins.Min() : null;
        primary.CheckOutTime = outs.Count > 0 ? outs.Max() : null;
        return primary;
    }

    /// <summary>
    /// Applies the same validation as creation, then overwrites the employee, date, times, status
    /// and notes, leaving Source unchanged. It rescores the target day, rescores the old day if the
    /// row moved, and checks the row against the other rows of its day for duplicate or overlap
    /// exceptions.
    /// </summary>
    public async Task<Result<AttendanceLogDto>> UpdateLogAsync(UpdateAttendanceLogDto dto)
    {
        _logger.LogInformation("Updating attendance log: {LogId}", dto.Id);

        if (dto.Id == Guid.Empty)
        {
            return Result<AttendanceLogDto>.Failure("Attendance log ID cannot be empty");
        }

        var validationErrors = await ValidateAttendanceLogAsync(dto.EmployeeId, dto.Date, dto.CheckInTime, dto.CheckOutTime);
        if (validationErrors.Count > 0)
        {
            return Result<AttendanceLogDto>.Failure(validationErrors);
        }

        try
        {
            var log = await _attendanceLogRepository.GetByIdAsync(dto.Id);
            if (log == null)
            {
                return Result<AttendanceLogDto>.Failure($"Attendance log with ID '{dto.Id}' not found");
            }

            // The previous employee and date are captured before they are overwritten, so the day
            // the row leaves can be rescored afterwards.
            var previousEmployeeId = log.EmployeeId;
            var previousDate = log.Date;
            log.EmployeeId = dto.EmployeeId;
            log.Date = dto.Date;
            log.CheckInTime = dto.CheckInTime;
            log.CheckOutTime = dto.CheckOutTime;
            log.Status = dto.Status;
            log.Notes = dto.Notes;

            // The log is passed as ensureIncluded so it is scored with the target day's rows even
            // when the day query has not picked it up, as happens when the date or employee has
            // just changed.
            await CalculateLateAndOvertimeForDateAsync(log.EmployeeId, log.Date, log);

            await _attendanceLogRepository.UpdateAsync(log);
            // The old day is scored again only once the moved row is saved, so it is no longer
            // among that day's rows.
            if (previousEmployeeId != log.EmployeeId || previousDate != log.Date)
            {
                await CalculateLateAndOvertimeForDateAsync(previousEmployeeId, previousDate);
            }

            var employee = await _employeeRepository.GetWithDetailsAsync(log.EmployeeId);
            // This set includes the updated row itself, and AutoCreateExceptionsAsync skips it by
            // id.
            var sameEmployeeAndDateLogs = await _attendanceLogRepository
                .GetByEmployeeAndDateRangeAsync(log.EmployeeId, log.Date, log.Date);
            await AutoCreateExceptionsAsync(log, sameEmployeeAndDateLogs);

            _logger.LogInformation("Attendance log updated: {LogId}", dto.Id);

            await NotifyAsync("Attendance Log Updated",
                $"Attendance log for {employee!.FullName} on {log.Date:yyyy-MM-dd} has been updated.",
                NotificationType.Attendance, log.Id, nameof(AttendanceLog));

            await _unitOfWork.SaveChangesAsync();
            return Result<AttendanceLogDto>.Success(MapToLogDto(log, employee!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating attendance log: {LogId}", dto.Id);
            throw;
        }
    }

    /// <summary>
    /// The row is loaded first, both to return a not-found failure and to read the date and
    /// employee name for the notification. The name falls back to "employee" when the Employee
    /// navigation is not populated. The notification carries no related entity id or type.
    /// </summary>
    public async Task<Result<bool>> DeleteLogAsync(Guid id)
    {
        _logger.LogInformation("Deleting attendance log: {LogId}", id);

        if (id == Guid.Empty)
        {
            return Result<bool>.Failure("Attendance log ID cannot be empty");
        }

        try
        {
            var log = await _attendanceLogRepository.GetByIdAsync(id);
            if (log == null)
            {
                return Result<bool>.Failure($"Attendance log with ID '{id}' not found");
            }

            await _attendanceLogRepository.DeleteAsync(id);

            _logger.LogInformation("Attendance log deleted: {LogId}", id);

            await NotifyAsync("Attendance Log Deleted",
                $"Attendance log for {log.Employee?.FullName ?? "employee"} on {log.Date:yyyy-MM-dd} has been deleted.",
                NotificationType.Attendance);

            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting attendance log: {LogId}", id);
            throw;
        }
    }

    #endregion

    #region Dashboard & Stats Methods

    /// <summary>
    /// Builds a Sunday-to-Saturday week around the target date. For each day it builds a one-day
    /// period for every active employee and counts present, late, on-leave and absent. The target
    /// day's counts become the headline figures. The number of resolver calls grows as 7 times the
    /// active employee count, times two.
    /// </summary>
    public async Task<Result<AttendanceDashboardDto>> GetDashboardAsync(DateOnly? date = null)
    {
        // With no date given, the tenant-local today is used.
        var targetDate = date ?? await _tenantClock.GetLocalTodayAsync();
        _logger.LogInformation("Getting attendance dashboard for {Date}", targetDate);

        try
        {
            // The real local today and time are fetched separately from targetDate, so the
            // calculator judges past, current and pending days against now, whatever week is being
            // viewed.
            var localToday = await _tenantClock.GetLocalTodayAsync();
            var localTime = await _tenantClock.GetLocalTimeOfDayAsync();

            // The headline total comes from CountAsync, while the daily tallies iterate
            // GetActiveWithWorkShiftAsync. The total and the sum of the daily categories are
            // therefore not tied to each other.
            var totalEmployees = await _employeeRepository.CountAsync();
            var employees = await _employeeRepository.GetActiveWithWorkShiftAsync();

            // DayOfWeek counts Sunday as 0. For a Wednesday (3), weekStart is the Sunday three
            // days earlier and weekEnd the following Saturday. The target date therefore always
            // lies inside the week.
            var weekStart = targetDate.AddDays(-(int)targetDate.DayOfWeek);
            var weekEnd = weekStart.AddDays(6);

            // Without a company profile, the business hours list is empty and ResolveWorkingDays
            // receives no entries.
            var companyProfile = await _companyProfileRepository.GetAsync();
            var businessHours = companyProfile != null
                ? await _companyProfileRepository.GetBusinessHoursAsync(companyProfile.Id)
                : new List<BusinessHours>();
            // Per-day authoritative working-day set. Same window,
            // same effective company id — safe to reuse for every employee/date.
            var workingDays = AttendancePeriodCalculator.ResolveWorkingDays(businessHours);

            var weekHolidays = await _holidayRepository.GetByDateRangeAsync(weekStart, weekEnd);
            // A set gives constant-time holiday lookups for every employee and day.
            var holidayDates = weekHolidays.Select(h => h.Date).ToHashSet();

            // Only approved leave overlapping the week is loaded. Grouping it by employee turns
            // each later lookup into a single dictionary access.
            var leaveRequests = await _leaveRequestRepository.GetOverlappingRangeWithDetailsAsync(weekStart, weekEnd, LeaveRequestStatus.Approved);
            var leavesByEmployee = leaveRequests
                .GroupBy(l => l.EmployeeId)
                .ToDictionary(g => g.Key, g => g.ToList());

            // All logs of the week are read in one query and then filtered in memory per employee
            // and day inside the loops.
            var weekLogs = await _attendanceLogRepository.FindAsync(
                a => a.Date >= weekStart && a.Date <= weekEnd);

            var weeklyOverview = new List<AttendanceOverviewDayDto>();
            int presentToday = 0, lateToday = 0, onLeaveToday = 0, absentToday = 0;

            for (var d = weekStart; d <= weekEnd; d = d.AddDays(1))
            {
                int present = 0, late = 0, onLeave = 0, absent = 0;

                foreach (var employee in employees)
                {
                    var empLogs = weekLogs
                        .Where(l => l.EmployeeId == employee.Id && l.Date == d)
                        .ToList();

                    // Shift bounds and working days are resolved for the single-day range d..d, so
                    // a shift change within the week is seen on the right day.
                    var shiftBoundsMap = await AttendancePeriodBuildHelper.BuildShiftBoundsMapAsync(
                        _effectiveShiftResolver, employee.Id, d, d, businessHours);
                    var workingDaysMap = await AttendancePeriodBuildHelper.BuildWorkingDaysMapAsync(
                        _effectiveShiftResolver, employee.Id, d, d, businessHours);
                    var punchesByDate = AttendancePeriodBuildHelper.BuildPunchesByDate(empLogs, shiftBoundsMap);
                    // If the employee has no approved leave this week, empLeaves stays null and an
                    // empty list is passed instead.
                    leavesByEmployee.TryGetValue(employee.Id, out var empLeaves);
                    var leaveByDate = AttendancePeriodCalculator.ExpandApprovedLeave(
                        empLeaves ?? new List<LeaveRequest>(), d, d);

                    // A one-day range yields one DayResult, taken with Days[0]. An empty per-day
                    // working-days map is passed as null rather than empty.
                    // recalculateLateFromShift is false, matching the default in
                    // BuildEmployeePeriodAsync.
                    var day = AttendancePeriodCalculator.Build(
                        d, d, localToday, localTime,
                        punchesByDate, workingDays, holidayDates, leaveByDate, shiftBoundsMap,
                        workingDaysMap.Count > 0 ? workingDaysMap : null,
                        employee.HireDate, employee.TerminationDate,
                        recalculateLateFromShift: false).Days[0];

                    // Only Present, Leave and Absent are counted. Other kinds, such as Holiday,
                    // NonWorking, Pending or NotEmployed, fall into no bucket. Late is a subset of
                    // present, so a late employee is counted in both.
                    switch (day.Kind)
                    {
                        case AttendancePeriodCalculator.DayKind.Present:
                            present++;
                            if (day.IsLate) late++;
                            break;
                        case AttendancePeriodCalculator.DayKind.Leave:
                            onLeave++;
                            break;
                        case AttendancePeriodCalculator.DayKind.Absent:
                            absent++;
                            break;
                    }
                }

                weeklyOverview.Add(new AttendanceOverviewDayDto(
                    d, d.DayOfWeek.ToString(), present, absent, late, onLeave));

                // Because the week is built from targetDate, exactly one iteration matches, and
                // the today counters are always taken from it.
                if (d == targetDate)
                {
                    presentToday = present;
                    lateToday = late;
                    onLeaveToday = onLeave;
                    absentToday = absent;
                }
            }

            var dashboard = new AttendanceDashboardDto(
                totalEmployees, presentToday, lateToday, onLeaveToday, absentToday, weeklyOverview);
            await _unitOfWork.SaveChangesAsync();
            return Result<AttendanceDashboardDto>.Success(dashboard);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting attendance dashboard");
            throw;
        }
    }

    /// <summary>
    /// The day counts and worked hours come from the calculated period. averageCheckIn comes from a
    /// separate repository query over the raw logs for the same range.
    /// </summary>
    public async Task<Result<EmployeeAttendanceSummaryDto>> GetEmployeeSummaryAsync(Guid employeeId, DateOnly from, DateOnly to)
    {
        _logger.LogInformation("Getting attendance summary for employee {EmployeeId} from {From} to {To}",
            employeeId, from, to);

        if (employeeId == Guid.Empty)
        {
            return Result<EmployeeAttendanceSummaryDto>.Failure("Employee ID cannot be empty");
        }

        if (from > to)
        {
            return Result<EmployeeAttendanceSummaryDto>.Failure("Start date must be before or equal to end date");
        }

        try
        {
            var employee = await _employeeRepository.GetWithDetailsAsync(employeeId);
            if (employee == null)
            {
                return Result<EmployeeAttendanceSummaryDto>.Failure($"Employee with ID '{employeeId}' not found");
            }

            var period = await BuildEmployeePeriodAsync(employeeId, from, to, employee);
            var averageCheckIn = await _attendanceLogRepository.GetAverageCheckInAsync(employeeId, from, to);

            var summary = new EmployeeAttendanceSummaryDto(
                employee.Id,
                employee.FullName,
                employee.EmployeeCode,
                employee.ProfilePictureUrl,
                employee.Department?.Name,
                employee.Position?.Title,
                period.TotalWorkedHours,
                averageCheckIn,
                period.PresentDays,
                period.AbsentDays,
                period.LateDays,
                period.LeaveDays,
                period.PendingDays,
                period.UnpaidLeaveDays);
            await _unitOfWork.SaveChangesAsync();
            return Result<EmployeeAttendanceSummaryDto>.Success(summary);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting attendance summary for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    /// <summary>
    /// Returns one DTO for each DayResult in the period, in the order the calculator produces them,
    /// including days without logs.
    /// </summary>
    public async Task<Result<List<EmployeeAttendanceDayDto>>> GetEmployeeLogsAsync(Guid employeeId, DateOnly from, DateOnly to)
    {
        _logger.LogInformation("Getting attendance logs for employee {EmployeeId}", employeeId);

        if (employeeId == Guid.Empty)
        {
            return Result<List<EmployeeAttendanceDayDto>>.Failure("Employee ID cannot be empty");
        }

        if (from > to)
        {
            return Result<List<EmployeeAttendanceDayDto>>.Failure("Start date must be before or equal to end date");
        }

        try
        {
            var employee = await _employeeRepository.GetWithDetailsAsync(employeeId);
            if (employee == null)
            {
                return Result<List<EmployeeAttendanceDayDto>>.Failure($"Employee with ID '{employeeId}' not found");
            }

            var period = await BuildEmployeePeriodAsync(employeeId, from, to, employee);

            var dtos = period.Days.Select(MapToEmployeeDayDto).ToList();
            await _unitOfWork.SaveChangesAsync();
            return Result<List<EmployeeAttendanceDayDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting attendance logs for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    /// <summary>
    /// Collects every input the calculator needs for one employee: logs, company working days,
    /// per-date shift bounds and working days, punches grouped by date, holidays, approved leave
    /// expanded to dates, and the tenant-local now. It then builds the period, bounded by hire and
    /// termination dates. The callers shown here all use the default recalculateLateFromShift of
    /// false.
    /// </summary>
    private async Task<AttendancePeriodCalculator.PeriodSummary> BuildEmployeePeriodAsync(
        Guid employeeId,
        DateOnly from,
        DateOnly to,
        Employee employee,
        bool recalculateLateFromShift = false)
    {
        var logs = await _attendanceLogRepository.GetByEmployeeAndDateRangeAsync(employeeId, from, to);
        // The shared calculator takes working days as an exact set ⇒ per-day authoritative.
        var companyProfile = await _companyProfileRepository.GetAsync();
        var businessHours = companyProfile != null
            ? await _companyProfileRepository.GetBusinessHoursAsync(companyProfile.Id)
            : new List<BusinessHours>();
        var defaultWorkingDays = AttendancePeriodCalculator.ResolveWorkingDays(businessHours);

        var shiftBoundsMap = await AttendancePeriodBuildHelper.BuildShiftBoundsMapAsync(
            _effectiveShiftResolver, employeeId, from, to, businessHours);
        // As on the dashboard, an empty per-date working-days map reaches Build as null.
        var workingDaysMap = await AttendancePeriodBuildHelper.BuildWorkingDaysMapAsync(
            _effectiveShiftResolver, employeeId, from, to, businessHours);
        // Punches are grouped by date using the shift bounds map, so that map must be built first.
        var punchesByDate = AttendancePeriodBuildHelper.BuildPunchesByDate(logs, shiftBoundsMap);

        var holidays = await _holidayRepository.GetByDateRangeAsync(from, to);
        var holidayDates = holidays.Select(h => h.Date).ToHashSet();

        var approvedLeaves = await _leaveRequestRepository.GetApprovedOverlappingForEmployeeAsync(employeeId, from, to);
        // Approved leave that overlaps the range is expanded into per-date entries limited to
        // from..to.
        var leaveByDate = AttendancePeriodCalculator.ExpandApprovedLeave(approvedLeaves, from, to);

        // Tenant-local today/now.
        var localToday = await _tenantClock.GetLocalTodayAsync();
        var localTime = await _tenantClock.GetLocalTimeOfDayAsync();
        return AttendancePeriodCalculator.Build(
            from, to, localToday, localTime, punchesByDate, defaultWorkingDays, holidayDates, leaveByDate,
            shiftBoundsMap, workingDaysMap.Count > 0 ? workingDaysMap : null,
            employee.HireDate, employee.TerminationDate, recalculateLateFromShift);
    }

    /// <summary>
    /// Recalculates lateness and overtime for every stored log row of an employee in a range
    /// from the effective shift of each date.
    /// </summary>
    public async Task<Result<int>> RecalculateLateAndOvertimeForEmployeePeriodAsync(Guid employeeId, DateOnly from, DateOnly to)
    {
        // Unlike the other public methods, this one has no try/catch, so exceptions propagate
        // without being logged here.
        if (employeeId == Guid.Empty)
        {
            return Result<int>.Failure("Employee ID cannot be empty");
        }

        if (from > to)
        {
            return Result<int>.Failure("Start date must be before or equal to end date");
        }

        var logs = await _attendanceLogRepository.GetByEmployeeAndDateRangeAsync(employeeId, from, to);
        var updated = 0;

        // Each distinct date is rescored once, but the returned count is the number of rows. For
        // example, three rows on Monday and one on Tuesday give two rescoring passes and a result
        // of 4.
        foreach (var date in logs.Select(l => l.Date).Distinct())
        {
            await CalculateLateAndOvertimeForDateAsync(employeeId, date);
            updated += logs.Count(l => l.Date == date);
        }

        await _unitOfWork.SaveChangesAsync();
        return Result<int>.Success(updated);
    }

    private static EmployeeAttendanceDayDto MapToEmployeeDayDto(AttendancePeriodCalculator.DayResult day)
    {
        // Pending days are split in two. Days outside the scheduled partition that show "—" go to
        // isFuture. Pending days inside the partition go to IsPending. No day sets both.
        var isFuture = day.StatusName == "—"
                        && day.Kind == AttendancePeriodCalculator.DayKind.Pending
                        && !day.CountsTowardScheduledPartition;
        // Marks both holiday days and days worked on a holiday. A Pending day with the literal "—"
        // outside the scheduled partition becomes isFuture, while a Pending day inside the
        // partition sets IsPending whatever its status name.
        var isHolidayDay = day.Kind == AttendancePeriodCalculator.DayKind.Holiday || day.IsHolidayWork;
        // The Absent, NonWorking and NotEmployed flags are exact matches on Kind. A day can set at
        // most one of them, while IsLate and the holiday flag can accompany other kinds.
        return new EmployeeAttendanceDayDto(
            day.Date,
            day.Kind.ToString(),
            day.StatusName,
            day.LogStatus,
            day.CheckInTime,
            day.CheckOutTime,
            day.WorkedHours,
            day.Kind == AttendancePeriodCalculator.DayKind.Absent,
            day.IsLate,
            day.Kind == AttendancePeriodCalculator.DayKind.NonWorking,
            isHolidayDay,
            isFuture,
            IsPending: day.Kind == AttendancePeriodCalculator.DayKind.Pending
                             && day.CountsTowardScheduledPartition,
            IsNotEmployed: day.Kind == AttendancePeriodCalculator.DayKind.NotEmployed,
            day.ShiftSpanHours);
    }

    #endregion

    #region Attendance Exception Methods

    /// <summary>
    /// Follows the same sequence as log lookup: an empty id fails, a missing row fails, and the
    /// employee is loaded with details for the DTO.
    /// </summary>
    public async Task<Result<AttendanceExceptionDto>> GetExceptionByIdAsync(Guid id)
    {
        _logger.LogInformation("Getting attendance exception by ID: {ExceptionId}", id);

        if (id == Guid.Empty)
        {
            return Result<AttendanceExceptionDto>.Failure("Exception ID cannot be empty");
        }

        try
        {
            var exception = await _attendanceExceptionRepository.GetByIdAsync(id);

            if (exception == null)
            {
                return Result<AttendanceExceptionDto>.Failure($"Attendance exception with ID '{id}' not found");
            }

            var employee = await _employeeRepository.GetWithDetailsAsync(exception.EmployeeId);

            await _unitOfWork.SaveChangesAsync();
            return Result<AttendanceExceptionDto>.Success(MapToExceptionDto(exception, employee!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting attendance exception: {ExceptionId}", id);
            throw;
        }
    }

    public async Task<Result<PagedResult<AttendanceExceptionListDto>>> GetExceptionsPagedAsync(AttendanceExceptionFilterDto filter)
    {
        _logger.LogInformation("Getting paged attendance exceptions");

        try
        {
            // The repository applies the filter and paging, and its figures are passed through
            // unchanged below.
            var pagedExceptions = await _attendanceExceptionRepository.GetPagedAsync(filter);

            // Employee is already eagerly loaded via Include in the repository layer,
            // so we don't need to re-fetch all employees in memory. Map directly from
            // the exception's navigation property which includes Department, Position, etc.
            var dtos = pagedExceptions.Items.Select(e => MapToExceptionListDto(e)).ToList();

            var result = new PagedResult<AttendanceExceptionListDto>(
                dtos,
                pagedExceptions.TotalCount,
                pagedExceptions.Page,
                pagedExceptions.PageSize);

            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<AttendanceExceptionListDto>>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting paged attendance exceptions");
            throw;
        }
    }

    /// <summary>
    /// Checks run in this order: empty ids, then field and reference rules, then employee existence
    /// and active status, then uniqueness per employee, date and type. At most one exception of a
    /// given type exists per employee per date. For example, a second MissingOutPunch on the same
    /// day is rejected even if it points to a different log.
    /// </summary>
    public async Task<Result<AttendanceExceptionDto>> CreateExceptionAsync(CreateAttendanceExceptionDto dto)
    {
        _logger.LogInformation("Creating attendance exception for employee {EmployeeId} on {Date}: {Type}",
            dto.EmployeeId, dto.Date, dto.ExceptionType);

        if (dto.EmployeeId == Guid.Empty)
        {
            return Result<AttendanceExceptionDto>.Failure("Employee ID cannot be empty");
        }

        // The log ids are optional. A null id is accepted, but a supplied Guid.Empty is rejected.
        if (dto.AttendanceLogId.HasValue && dto.AttendanceLogId.Value == Guid.Empty)
        {
            return Result<AttendanceExceptionDto>.Failure("Attendance log ID cannot be empty");
        }

        if (dto.SecondAttendanceLogId.HasValue && dto.SecondAttendanceLogId.Value == Guid.Empty)
        {
            return Result<AttendanceExceptionDto>.Failure("Second attendance log ID cannot be empty");
        }

        var validationErrors = await ValidateExceptionAsync(dto);
        if (validationErrors.Count > 0)
        {
            return Result<AttendanceExceptionDto>.Failure(validationErrors);
        }

        try
        {
            var employee = await _employeeRepository.GetWithDetailsAsync(dto.EmployeeId);
            if (employee == null)
            {
                return Result<AttendanceExceptionDto>.Failure("Employee not found");
            }

            if (!employee.IsActive)
            {
                return Result<AttendanceExceptionDto>.Failure("Cannot create exceptions for inactive employees");
            }

            var existsOfType = await _attendanceExceptionRepository.ExistsForEmployeeDateTypeAsync(
                dto.EmployeeId, dto.Date, dto.ExceptionType);
            if (existsOfType)
            {
                return Result<AttendanceExceptionDto>.Failure(
                    $"An exception of type '{dto.ExceptionType}' already exists for this employee on {dto.Date}");
            }

            // A new exception always starts as Pending. ResolveExceptionAsync is the only method
            // here that moves it out of that state.
            var exception = new AttendanceException
            {
                EmployeeId = dto.EmployeeId,
                Date = dto.Date,
                ExceptionType = dto.ExceptionType,
                AttendanceLogId = dto.AttendanceLogId,
                LogCheckInTime = dto.LogCheckInTime,
                LogCheckOutTime = dto.LogCheckOutTime,
                LogSource = dto.LogSource,
                SecondAttendanceLogId = dto.SecondAttendanceLogId,
                SecondLogCheckInTime = dto.SecondLogCheckInTime,
                SecondLogCheckOutTime = dto.SecondLogCheckOutTime,
                SecondLogSource = dto.SecondLogSource,
                Notes = dto.Notes,
                Status = AttendanceExceptionStatus.Pending
            };

            var savedException = await _attendanceExceptionRepository.AddAsync(exception);

            _logger.LogInformation("Attendance exception created: {ExceptionId}", savedException.Id);

            await NotifyAsync("Attendance Exception Created",
                $"{dto.ExceptionType} exception for {employee.FullName} on {dto.Date:yyyy-MM-dd}.",
                NotificationType.Attendance, savedException.Id, nameof(AttendanceException));

            await _unitOfWork.SaveChangesAsync();
            return Result<AttendanceExceptionDto>.Success(MapToExceptionDto(savedException, employee));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating attendance exception for employee {EmployeeId}", dto.EmployeeId);
            throw;
        }
    }

    /// <summary>
    /// The status moves one way only: a Pending exception can go to any status other than Pending.
    /// Rejecting requires non-blank notes. A second resolve of the same exception fails because it
    /// is no longer Pending.
    /// </summary>
    public async Task<Result<AttendanceExceptionDto>> ResolveExceptionAsync(ResolveAttendanceExceptionDto dto)
    {
        _logger.LogInformation("Resolving attendance exception: {ExceptionId} to {Status}", dto.Id, dto.Status);

        if (dto.Id == Guid.Empty)
        {
            return Result<AttendanceExceptionDto>.Failure("Exception ID cannot be empty");
        }

        if (dto.Status == AttendanceExceptionStatus.Pending)
        {
            return Result<AttendanceExceptionDto>.Failure("Cannot set status back to Pending");
        }

        if (dto.Status == AttendanceExceptionStatus.Rejected && string.IsNullOrWhiteSpace(dto.Notes))
        {
            return Result<AttendanceExceptionDto>.Failure("Notes are required when rejecting an exception");
        }

        try
        {
            var exception = await _attendanceExceptionRepository.GetByIdAsync(dto.Id);
            if (exception == null)
            {
                return Result<AttendanceExceptionDto>.Failure($"Attendance exception with ID '{dto.Id}' not found");
            }

            if (exception.Status != AttendanceExceptionStatus.Pending)
            {
                return Result<AttendanceExceptionDto>.Failure("Only pending exceptions can be resolved");
            }

            exception.Status = dto.Status;
            // Null notes keep the stored text, but any non-null value replaces it. For an approval
            // sent with "", the stored notes become "".
            exception.Notes = dto.Notes ?? exception.Notes;
            // The resolution timestamp is in UTC, whereas attendance dates in this class come from
            // the tenant-local clock.
            exception.ResolvedAt = DateTime.UtcNow;

            await _attendanceExceptionRepository.UpdateAsync(exception);

            var employee = await _employeeRepository.GetWithDetailsAsync(exception.EmployeeId);

            _logger.LogInformation("Attendance exception resolved: {ExceptionId} to {Status}", dto.Id, dto.Status);

            await NotifyAsync("Attendance Exception Resolved",
                $"Exception for {employee!.FullName} on {exception.Date:yyyy-MM-dd} marked as {dto.Status}.",
                NotificationType.Attendance, exception.Id, nameof(AttendanceException));

            await _unitOfWork.SaveChangesAsync();
            return Result<AttendanceExceptionDto>.Success(MapToExceptionDto(exception, employee!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error resolving attendance exception: {ExceptionId}", dto.Id);
            throw;
        }
    }

    public async Task<Result<AttendanceExceptionSummaryDto>> GetExceptionSummaryAsync(DateOnly from, DateOnly to)
    {
        _logger.LogInformation("Getting exception summary from {From} to {To}", from, to);

        if (from > to)
        {
            return Result<AttendanceExceptionSummaryDto>.Failure("Start date must be before or equal to end date");
        }

        try
        {
            // Everything below is derived from this per-type dictionary. Types with no rows read
            // as 0 through GetValueOrDefault.
            var countByType = await _attendanceExceptionRepository.GetCountByTypeAsync(from, to);

            var totalExceptions = countByType.Values.Sum();

            // missingOutPunchCount adds both MissingOutPunch and MissingInPunch. The decimal cast
            // avoids integer division. For example, 5 of 8 gives 62.5, which Math.Round's default
            // to-even rounding turns into 62. A total of 0 gives 0.
            var missingOutPunchCount = countByType.GetValueOrDefault(AttendanceExceptionType.MissingOutPunch, 0)
                                     + countByType.GetValueOrDefault(AttendanceExceptionType.MissingInPunch, 0);
            var missingOutPunchPct = totalExceptions > 0
                ? Math.Round((decimal)missingOutPunchCount / totalExceptions * 100, 0)
                : 0m;

            // Duplicate entries and overlapping logs are counted together as conflicts.
            var conflictCount = countByType.GetValueOrDefault(AttendanceExceptionType.OverlappingLogs, 0)
                              + countByType.GetValueOrDefault(AttendanceExceptionType.DuplicateEntry, 0);

            // The day-over-day change uses tenant-local today and yesterday, independent of the
            // from..to range. It is negative when yesterday had more exceptions.
            var today = await _tenantClock.GetLocalTodayAsync();
            var yesterday = today.AddDays(-1);
            var yesterdayCount = await _attendanceExceptionRepository.GetCountForDateAsync(yesterday);
            var todayCount = await _attendanceExceptionRepository.GetCountForDateAsync(today);
            var changeFromYesterday = todayCount - yesterdayCount;

            var avgResolutionHours = await _attendanceExceptionRepository.GetAverageResolutionTimeHoursAsync(from, to);

            var summary = new AttendanceExceptionSummaryDto(
                totalExceptions,
                changeFromYesterday,
                missingOutPunchCount,
                missingOutPunchPct,
                conflictCount,
                avgResolutionHours);
            await _unitOfWork.SaveChangesAsync();
            return Result<AttendanceExceptionSummaryDto>.Success(summary);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting exception summary");
            throw;
        }
    }

    #endregion

    #region Notification Helper

    /// <summary>
    /// Any failure in creating a notification is logged and swallowed, so the calling operation
    /// still reaches its SaveChangesAsync and returns success. userId defaults to null, and the
    /// fifth DTO argument is always null here.
    /// </summary>
    private async Task NotifyAsync(
        string title, string message, NotificationType type,
        Guid? relatedEntityId = null, string? relatedEntityType = null, Guid? userId = null)
    {
        try
        {
            var dto = new HRSystem.Application.DTOs.Notification.CreateNotificationDto(
                userId,
                title,
                message,
                type,
                null,
                relatedEntityType,
                relatedEntityId);

            await _notificationService.CreateAsync(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create notification: {Title}", title);
        }
    }

    #endregion

    #region Private Validation & Helper Methods

    /// <summary>
    /// The cheap checks run first, and any error they find returns before the database is touched.
    /// A missing employee returns at once. An inactive employee adds an error, but the holiday
    /// check still runs. A holiday only logs a warning and never blocks the log.
    /// </summary>
    private async Task<List<string>> ValidateAttendanceLogAsync(
        Guid employeeId, DateOnly date, TimeSpan? checkIn, TimeSpan? checkOut)
    {
        var errors = new List<string>();

        if (employeeId == Guid.Empty)
        {
            errors.Add("Employee ID is required");
        }

        // Compared with tenant-local today, so today is allowed and tomorrow is rejected.
        if (date > await _tenantClock.GetLocalTodayAsync())
        {
            errors.Add("Attendance date cannot be in the future");
        }

        // At most one of the two errors below can occur. For example, 09:00 to 08:00 fails the
        // order check and gives -1 hours, which is not above 24, while 00:00 to 25:00 passes the
        // order check and fails the limit.
        if (checkIn.HasValue && checkOut.HasValue)
        {
            if (checkOut.Value <= checkIn.Value)
            {
                errors.Add("Check-out time must be after check-in time");
            }

            var totalHours = (checkOut.Value - checkIn.Value).TotalHours;
            if (totalHours > MAX_HOURS_PER_DAY)
            {
                errors.Add($"Total hours cannot exceed {MAX_HOURS_PER_DAY} hours");
            }
        }

        if (errors.Count > 0) return errors;

        var employee = await _employeeRepository.GetByIdAsync(employeeId);
        if (employee == null)
        {
            errors.Add("Employee not found");
            return errors;
        }

        if (!employee.IsActive)
        {
            errors.Add("Cannot log attendance for inactive employees");
        }

        var isHoliday = await _holidayRepository.IsHolidayAsync(date);
        if (isHoliday)
        {
            _logger.LogWarning("Attendance log being created on a holiday: {Date} for employee {EmployeeId}",
                date, employeeId);
        }

        return errors;
    }

    /// <summary>
    /// All errors are collected and none stops early. Missing-punch types need a log id or at least
    /// one log time. The conflict types pass as soon as any one of the two log ids or two check-in
    /// times is provided.
    /// </summary>
    private async Task<List<string>> ValidateExceptionAsync(CreateAttendanceExceptionDto dto)
    {
        var errors = new List<string>();

        if (dto.EmployeeId == Guid.Empty)
        {
            errors.Add("Employee ID is required");
        }

        if (dto.Date > await _tenantClock.GetLocalTodayAsync())
        {
            errors.Add("Exception date cannot be in the future");
        }

        // The generic Enum.IsDefined catches numeric values cast to AttendanceExceptionType that
        // match no named member.
        if (!Enum.IsDefined(dto.ExceptionType))
        {
            errors.Add("Invalid exception type");
        }

        if (dto.ExceptionType is AttendanceExceptionType.MissingOutPunch or AttendanceExceptionType.MissingInPunch)
        {
            if (!dto.AttendanceLogId.HasValue && dto.LogCheckInTime == null && dto.LogCheckOutTime == null)
            {
                errors.Add("Missing punch exceptions must reference a log or provide log time details");
            }
        }

        if (dto.ExceptionType is AttendanceExceptionType.DuplicateEntry or AttendanceExceptionType.OverlappingLogs)
        {
            if (!dto.AttendanceLogId.HasValue && !dto.SecondAttendanceLogId.HasValue
                && dto.LogCheckInTime == null && dto.SecondLogCheckInTime == null)
            {
                errors.Add("Conflict exceptions must reference two logs or provide both log time details");
            }
        }

        return errors;
    }

    /// <summary>
    /// Rescores every row of one employee-day together, so lateness and overtime reflect all
    /// segments of that day. The extra ensureIncluded row is scored but not written here. The
    /// caller adds or updates it itself, before or after this call.
    /// </summary>
    private async Task CalculateLateAndOvertimeForDateAsync(
        Guid employeeId, DateOnly date, AttendanceLog? ensureIncluded = null)
    {
        var persistedLogs = await _attendanceLogRepository.GetTrackedByEmployeeAndDateAsync(employeeId, date)
            ?? new List<AttendanceLog>();
        var dayLogs = persistedLogs;
        // A new list is built so the row can be added without changing the list the repository
        // returned. For example, two stored rows plus a new unsaved row give three rows to score
        // and two UpdateAsync calls.
        if (ensureIncluded != null && dayLogs.All(l => l.Id != ensureIncluded.Id))
        {
            dayLogs = new List<AttendanceLog>(1 + persistedLogs.Count);
            dayLogs.AddRange(persistedLogs);
            dayLogs.Add(ensureIncluded);
        }

        // A day with no rows returns without resolving shift bounds. This happens when the only
        // row of a day has moved elsewhere.
        if (dayLogs.Count == 0)
        {
            return;
        }

        var bounds = await AttendancePeriodBuildHelper.ResolveBoundsForLogDateAsync(
            _effectiveShiftResolver, employeeId, date);
        // Shared algorithm: identical first-In/last-Out + multi-punch result that
        // payroll computes, so stored attendance lateness/OT agrees across the system.
        AttendancePunchCalculator.ApplyDayLateAndOvertime(dayLogs, bounds);

        // Only the rows read from the repository are written back, and ensureIncluded is left to
        // the caller.
        foreach (var log in persistedLogs)
        {
            await _attendanceLogRepository.UpdateAsync(log);
        }
    }

    /// <summary>
    /// Compares the updated row with each other row of its day. Duplicate is checked before
    /// overlap, so one pair yields at most one exception type. Because creation is deduplicated by
    /// employee, date and type, a day ends up with at most one DuplicateEntry and one
    /// OverlappingLogs exception however many pairs match.
    /// </summary>
    private async Task AutoCreateExceptionsAsync(AttendanceLog newLog, List<AttendanceLog> existingLogs)
    {
        if (existingLogs.Count == 0) return;

        foreach (var existing in existingLogs)
        {
            if (existing.Id == newLog.Id) continue;

            if (IsDuplicateEntry(newLog, existing))
            {
                // The existing row fills the first log slot and the updated row the second, each
                // with its times and source copied at this moment.
                await CreateExceptionIfNotExistsAsync(new AttendanceException
                {
                    EmployeeId = newLog.EmployeeId,
                    Date = newLog.Date,
                    ExceptionType = AttendanceExceptionType.DuplicateEntry,
                    AttendanceLogId = existing.Id,
                    LogCheckInTime = existing.CheckInTime,
                    LogCheckOutTime = existing.CheckOutTime,
                    LogSource = existing.Source.ToString(),
                    SecondAttendanceLogId = newLog.Id,
                    SecondLogCheckInTime = newLog.CheckInTime,
                    SecondLogCheckOutTime = newLog.CheckOutTime,
                    SecondLogSource = newLog.Source.ToString(),
                    Status = AttendanceExceptionStatus.Pending
                });

                _logger.LogInformation(
                    "Auto-created DuplicateEntry exception for employee {EmployeeId} on {Date}: Log {LogA} vs {LogB}",
                    newLog.EmployeeId, newLog.Date, existing.Id, newLog.Id);
            }
            else if (IsOverlapping(newLog, existing))
            {
                await CreateExceptionIfNotExistsAsync(new AttendanceException
                {
                    EmployeeId = newLog.EmployeeId,
                    Date = newLog.Date,
                    ExceptionType = AttendanceExceptionType.OverlappingLogs,
                    AttendanceLogId = existing.Id,
                    LogCheckInTime = existing.CheckInTime,
                    LogCheckOutTime = existing.CheckOutTime,
                    LogSource = existing.Source.ToString(),
                    SecondAttendanceLogId = newLog.Id,
                    SecondLogCheckInTime = newLog.CheckInTime,
                    SecondLogCheckOutTime = newLog.CheckOutTime,
                    SecondLogSource = newLog.Source.ToString(),
                    Status = AttendanceExceptionStatus.Pending
                });

                _logger.LogInformation(
                    "Auto-created OverlappingLogs exception for employee {EmployeeId} on {Date}: Log {LogA} vs {LogB}",
                    newLog.EmployeeId, newLog.Date, existing.Id, newLog.Id);
            }
        }
    }

    /// <summary>
    /// Scans every log of one date, grouped by employee. It creates at most one MissingOutPunch and
    /// one MissingInPunch per employee for that date. Exceptions that already exist stop creation,
    /// so running the scan again for the same date adds nothing new of those types.
    /// </summary>
    public async Task<Result<int>> DetectMissingPunchExceptionsAsync(DateOnly date)
    {
        _logger.LogInformation("Running missing-punch detection for {Date}", date);

        try
        {
            var companyProfile = await _companyProfileRepository.GetAsync();
            var companyShiftStart = new TimeSpan(9, 0, 0);
            var companyShiftEnd = new TimeSpan(17, 0, 0);

            if (companyProfile != null)
            {
                var businessHours = await _companyProfileRepository.GetBusinessHoursAsync(companyProfile.Id);
                var todayHours = businessHours.FirstOrDefault(bh => bh.DayOfWeek == date.DayOfWeek);

                if (todayHours != null)
                {
                    companyShiftStart = todayHours.StartTime ?? companyShiftStart;
                    companyShiftEnd = todayHours.EndTime ?? companyShiftEnd;
                }
                else
                {
                    _logger.LogInformation("Date {Date} ({DayOfWeek}) has no company schedule — using defaults",
                        date, date.DayOfWeek);
                }
            }

            // With no logs for the date, the method saves and returns 0 without notifying.
            var dateLogs = await _attendanceLogRepository.GetByDateAsync(date);

            if (dateLogs.Count == 0)
            {
                _logger.LogInformation("No attendance logs found for {Date}", date);
                await _unitOfWork.SaveChangesAsync();
                return Result<int>.Success(0);
            }

            var logsByEmployee = dateLogs.GroupBy(l => l.EmployeeId);
            var createdCount = 0;
            var localToday = await _tenantClock.GetLocalTodayAsync();
            var now = await _tenantClock.GetLocalTimeOfDayAsync();

            foreach (var employeeLogs in logsByEmployee)
            {
                var employeeId = employeeLogs.Key;
                var logs = employeeLogs.ToList();

                var shiftBounds = await AttendancePeriodBuildHelper.ResolveBoundsForLogDateAsync(
                    _effectiveShiftResolver, employeeId, date);
                var shiftStart = shiftBounds.StartTime;
                var shiftEnd = shiftBounds.EndTime;
                // Missing check-outs are flagged only once the shift has ended relative to
                // tenant-local now, while missing check-ins have no time condition.
                var shiftHasEnded = shiftBounds.HasShiftEnded(date, localToday, now);

                // These flags start from the stored exceptions and are set to true after a
                // creation, keeping the limit of one per type both within this run and across
                // runs.
                var hasMissingOutException = await _attendanceExceptionRepository
                    .ExistsForEmployeeDateTypeAsync(employeeId, date, AttendanceExceptionType.MissingOutPunch);

                var hasMissingInException = await _attendanceExceptionRepository
                    .ExistsForEmployeeDateTypeAsync(employeeId, date, AttendanceExceptionType.MissingInPunch);

                foreach (var log in logs)
                {
                    if (log.CheckInTime.HasValue && log.CheckOutTime == null && !hasMissingOutException && shiftHasEnded)
                    {
                        // An open check-in is not flagged if any other row of that employee-day
                        // has a check-out. For rows 08:00–12:00 and 13:00–open, the first row's
                        // check-out prevents the exception.
                        var hasSecondLog = logs.Any(other =>
                            other.Id != log.Id && other.CheckOutTime.HasValue);

                        if (!hasSecondLog)
                        {
                            await _attendanceExceptionRepository.AddAsync(new AttendanceException
                            {
                                EmployeeId = employeeId,
                                Date = date,
                                ExceptionType = AttendanceExceptionType.MissingOutPunch,
                                AttendanceLogId = log.Id,
                                LogCheckInTime = log.CheckInTime,
                                LogCheckOutTime = null,
                                LogSource = log.Source.ToString(),
                                Status = AttendanceExceptionStatus.Pending
                            });
                            createdCount++;
                            hasMissingOutException = true;

                            _logger.LogInformation(
                                "Detected MissingOutPunch for employee {EmployeeId} on {Date} (checked in at {CheckIn}, shift ends at {ShiftEnd})",
                                employeeId, date, log.CheckInTime, shiftEnd);
                        }
                    }

                    if (!log.CheckInTime.HasValue && log.CheckOutTime.HasValue && !hasMissingInException)
                    {
                        // Likewise, a check-out-only row is not flagged when another row of the
                        // day has a check-in.
                        var hasSecondLog = logs.Any(other =>
                            other.Id != log.Id && other.CheckInTime.HasValue);

                        if (!hasSecondLog)
                        {
                            await _attendanceExceptionRepository.AddAsync(new AttendanceException
                            {
                                EmployeeId = employeeId,
                                Date = date,
                                ExceptionType = AttendanceExceptionType.MissingInPunch,
                                AttendanceLogId = log.Id,
                                LogCheckInTime = null,
                                LogCheckOutTime = log.CheckOutTime,
                                LogSource = log.Source.ToString(),
                                Status = AttendanceExceptionStatus.Pending
                            });
                            createdCount++;
                            hasMissingInException = true;

                            _logger.LogInformation(
                                "Detected MissingInPunch for employee {EmployeeId} on {Date} (checked out at {CheckOut}, shift starts at {ShiftStart})",
                                employeeId, date, log.CheckOutTime, shiftStart);
                        }
                    }
                }
            }

            _logger.LogInformation(
                "Missing-punch detection completed for {Date}: {Count} exceptions created",
                date, createdCount);

            // One summary notification covers all employees, and it is sent only when something
            // was created.
            if (createdCount > 0)
            {
                await NotifyAsync("Missing Punch Detection",
                    $"{createdCount} missing punch exception(s) detected for {date:yyyy-MM-dd}.",
                    NotificationType.Attendance);
            }

            await _unitOfWork.SaveChangesAsync();
            return Result<int>.Success(createdCount);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error running missing-punch detection for {Date}", date);
            throw;
        }
    }

    /// <summary>
    /// The duplicate check looks only at employee, date and type, not at the log ids. A second
    /// conflicting pair on the same day therefore adds nothing.
    /// </summary>
    private async Task CreateExceptionIfNotExistsAsync(AttendanceException exception)
    {
        var exists = await _attendanceExceptionRepository.ExistsForEmployeeDateTypeAsync(
            exception.EmployeeId, exception.Date, exception.ExceptionType);

        if (!exists)
        {
            await _attendanceExceptionRepository.AddAsync(exception);
            _logger.LogInformation(
                "Auto-created {Type} exception for employee {EmployeeId} on {Date}",
                exception.ExceptionType, exception.EmployeeId, exception.Date);
        }
    }

    /// <summary>
    /// Both rows need a check-in. Rows from the same Source never count as duplicates. Check-in
    /// 08:00 from one source and 08:04 from another gives 4 minutes, so it is a duplicate. The
    /// absolute value makes the order of the arguments irrelevant.
    /// </summary>
    private static bool IsDuplicateEntry(AttendanceLog logA, AttendanceLog logB)
    {
        if (!logA.CheckInTime.HasValue || !logB.CheckInTime.HasValue)
        {
            return false;
        }

        var timeDifference = Math.Abs((logA.CheckInTime.Value - logB.CheckInTime.Value).TotalMinutes);

        return logA.Source != logB.Source && timeDifference <= DUPLICATE_THRESHOLD_MINUTES;
    }

    /// <summary>
    /// Both rows must have a check-in and a check-out. The comparisons are strict, so 08:00–12:00
    /// and 12:00–16:00 only touch and do not overlap, while 08:00–12:30 and 12:00–16:00 do overlap.
    /// </summary>
    private static bool IsOverlapping(AttendanceLog logA, AttendanceLog logB)
    {
        if (!logA.CheckInTime.HasValue || !logA.CheckOutTime.HasValue)
        {
            return false;
        }

        if (!logB.CheckInTime.HasValue || !logB.CheckOutTime.HasValue)
        {
            return false;
        }

        return logA.CheckInTime.Value < logB.CheckOutTime.Value &&
               logB.CheckInTime.Value < logA.CheckOutTime.Value;
    }

    #endregion

    #region Mapping Methods

    /// <summary>
    /// The employee must be non-null. Department and position may be missing and then map to null.
    /// Status and Source are sent both as enum values and as their names.
    /// </summary>
    private static AttendanceLogDto MapToLogDto(AttendanceLog log, Employee employee)
    {
        return new AttendanceLogDto(
            log.Id,
            log.EmployeeId,
            employee.FullName,
            employee.EmployeeCode,
            employee.ProfilePictureUrl,
            employee.Department?.Name,
            employee.Position?.Title,
            log.Date,
            log.CheckInTime,
            log.CheckOutTime,
            log.TotalHours,
            log.Status,
            log.Status.ToString(),
            log.Source,
            log.Source.ToString(),
            log.LateMinutes,
            log.EarlyDepartureMinutes,
            log.OvertimeMinutes,
            log.IsLate,
            log.IsEarlyDeparture,
            log.HasOvertime,
            log.Notes,
            log.CreatedAt,
            log.UpdatedAt);
    }

    /// <summary>
    /// An explicitly passed employee takes precedence over the log's Employee navigation.
    /// GetLogsPagedAsync passes only the log, so the navigation is used. The name falls back to an
    /// empty string, and the other fields fall back to null.
    /// </summary>
    private static AttendanceLogListDto MapToLogListDto(AttendanceLog log, Employee? employee = null)
    {
        return new AttendanceLogListDto(
            log.Id,
            log.EmployeeId,
            employee?.FullName ?? log.Employee?.FullName ?? string.Empty,
            employee?.EmployeeCode ?? log.Employee?.EmployeeCode,
            employee?.ProfilePictureUrl ?? log.Employee?.ProfilePictureUrl,
            employee?.Department?.Name ?? log.Employee?.Department?.Name,
            log.Date,
            log.CheckInTime,
            log.CheckOutTime,
            log.TotalHours,
            log.Status,
            log.Status.ToString());
    }

    /// <summary>
    /// The employee must be non-null. The type is sent both raw and as the label from
    /// FormatExceptionTypeName.
    /// </summary>
    private static AttendanceExceptionDto MapToExceptionDto(AttendanceException exc, Employee employee)
    {
        return new AttendanceExceptionDto(
            exc.Id,
            exc.EmployeeId,
            employee.FullName,
            employee.EmployeeCode,
            employee.ProfilePictureUrl,
            employee.Department?.Name,
            employee.Position?.Title,
            exc.Date,
            exc.ExceptionType,
            FormatExceptionTypeName(exc.ExceptionType),
            exc.AttendanceLogId,
            exc.LogCheckInTime,
            exc.LogCheckOutTime,
            exc.LogSource,
            exc.SecondAttendanceLogId,
            exc.SecondLogCheckInTime,
            exc.SecondLogCheckOutTime,
            exc.SecondLogSource,
            exc.Status,
            exc.Status.ToString(),
            exc.Notes,
            exc.ResolvedByUserId,
            exc.ResolvedAt,
            exc.CreatedAt,
            exc.UpdatedAt);
    }

    /// <summary>
    /// Uses the same precedence as MapToLogListDto: the passed employee first, then the exception's
    /// Employee navigation, then an empty name.
    /// </summary>
    private static AttendanceExceptionListDto MapToExceptionListDto(AttendanceException exc, Employee? employee = null)
    {
        return new AttendanceExceptionListDto(
            exc.Id,
            exc.EmployeeId,
            employee?.FullName ?? exc.Employee?.FullName ?? string.Empty,
            employee?.ProfilePictureUrl ?? exc.Employee?.ProfilePictureUrl,
            employee?.Department?.Name ?? exc.Employee?.Department?.Name,
            exc.Date,
            exc.ExceptionType,
            FormatExceptionTypeName(exc.ExceptionType),
            exc.LogCheckInTime,
            exc.LogCheckOutTime,
            exc.LogSource,
            exc.SecondLogCheckInTime,
            exc.SecondLogCheckOutTime,
            exc.SecondLogSource,
            exc.Status,
            exc.Status.ToString());
    }

    /// <summary>
    /// The four known types get spaced labels. Any other value falls back to its enum name, or to
    /// its number if it is undefined.
    /// </summary>
    private static string FormatExceptionTypeName(AttendanceExceptionType type)
    {
        return type switch
        {
            AttendanceExceptionType.MissingOutPunch => "Missing Out Punch",
            AttendanceExceptionType.MissingInPunch => "Missing In Punch",
            AttendanceExceptionType.OverlappingLogs => "Overlapping Logs",
            AttendanceExceptionType.DuplicateEntry => "Duplicate Entry",
            _ => type.ToString()
        };
    }

    #endregion
}
