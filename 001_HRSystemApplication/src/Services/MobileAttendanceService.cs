/*
 * Each public method follows the same path. It rejects bad input or an unknown employee with a
 * Failure result (ValidateLocationAsync checks only coordinates), reads the tenant-local date and
 * time, builds the response, saves the unit of work and returns Success; unexpected exceptions are
 * logged and rethrown. Check-in adds a new log row for today and check-out closes the open one,
 * and both rescore all of the day's rows against the effective shift before saving. The read views
 * share two builders: one makes today's card, and one classifies each date in a range for the
 * calendar, monthly summary and day details. Place and device text are written into a log's notes
 * in a fixed prefix-and-suffix format and read back by prefix, so the writing and parsing helpers
 * must change together.
 */
using System.Globalization;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Backs the mobile attendance screens: check-in and check-out validated against the active office
/// locations (GPS, radius in metres), today's card, history, day details, calendar, monthly summary
/// and the home dashboard. Punches are attendance logs from the mobile app, scored against the
/// effective shift as AttendanceService scores them; the log has no location columns, so the office
/// and the device are written into its notes and read back from there.
/// </summary>
public class MobileAttendanceService : IMobileAttendanceService
{
    /// <summary>
    /// These prefixes and suffixes form the note text that ParsePlace and ParseDevice later search
    /// for; if any of them changes, rows already stored can no longer be parsed by those helpers.
    /// </summary>
    private const string CheckInNote = "Mobile check-in at ";
    private const string CheckOutNote = "Mobile check-out at ";
    private const string VerifiedNote = " (GPS verified)";
    private const string OutsideNote = " (outside office area)";
    private const string DeviceNote = "Device: ";
    /// <summary>
    /// FindSegment splits notes on this separator, so a place label or device string that itself
    /// contains "; " is cut at that point when read back.
    /// </summary>
    private const string NoteSeparator = "; ";
    /// <summary>
    /// Mean Earth radius used by the haversine formula in DistanceMeters.
    /// </summary>
    private const double EarthRadiusMeters = 6_371_000;

    private readonly IAttendanceLogRepository _attendanceLogRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IOfficeLocationRepository _officeLocationRepository;
    private readonly IHolidayRepository _holidayRepository;
    private readonly ICompanyProfileRepository _companyProfileRepository;
    private readonly ILeaveRequestRepository _leaveRequestRepository;
    private readonly IEventRepository _eventRepository;
    private readonly IPolicyRepository _policyRepository;
    private readonly IEffectiveShiftResolver _effectiveShiftResolver;
    /// <summary>
    /// Supplies the tenant-local date and time that every method uses in place of the machine
    /// clock.
    /// </summary>
    private readonly ITenantClock _tenantClock;
    private readonly ILogger<MobileAttendanceService> _logger;
    private readonly IUnitOfWork _unitOfWork;

    public MobileAttendanceService(
        IAttendanceLogRepository attendanceLogRepository,
        IEmployeeRepository employeeRepository,
        IOfficeLocationRepository officeLocationRepository,
        IHolidayRepository holidayRepository,
        ICompanyProfileRepository companyProfileRepository,
        ILeaveRequestRepository leaveRequestRepository,
        IEventRepository eventRepository,
        IPolicyRepository policyRepository,
        IEffectiveShiftResolver effectiveShiftResolver,
        ITenantClock tenantClock,
        ILogger<MobileAttendanceService> logger,
        IUnitOfWork unitOfWork)
    {
        _attendanceLogRepository = attendanceLogRepository;
        _employeeRepository = employeeRepository;
        _officeLocationRepository = officeLocationRepository;
        _holidayRepository = holidayRepository;
        _companyProfileRepository = companyProfileRepository;
        _leaveRequestRepository = leaveRequestRepository;
        _eventRepository = eventRepository;
        _policyRepository = policyRepository;
        _effectiveShiftResolver = effectiveShiftResolver;
        _tenantClock = tenantClock;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    #region Dashboard, today and summaries

    /// <summary>
    /// Combines the same today card and monthly summary the standalone endpoints return with up to
    /// five upcoming events and the most recently changed active policy.
    /// </summary>
    public async Task<Result<MobileHomeDashboardDto>> GetHomeDashboardAsync(Guid employeeId)
    {
        _logger.LogInformation("Getting mobile home dashboard for employee {EmployeeId}", employeeId);

        // No requireActive here, so inactive employees can still open the dashboard; only the
        // punch methods refuse them.
        var (employee, error) = await LoadEmployeeAsync(employeeId);
        if (employee is null)
        {
            return Result<MobileHomeDashboardDto>.Failure(error!);
        }

        try
        {
            var today = await _tenantClock.GetLocalTodayAsync();
            // Sub-second ticks are dropped so that times compare and display at whole-second
            // precision.
            var now = TrimToSeconds(await _tenantClock.GetLocalTimeOfDayAsync());

            // Hours 0–11 give morning, 12–16 afternoon, and 17 onward evening; for example, 16:59
            // is afternoon and 17:00 is evening.
            var greeting = now.Hours switch
            {
                < 12 => "Good morning",
                < 17 => "Good afternoon",
                _ => "Good evening"
            };
            var profile = new MobileHomeProfileDto(
                employee.Id,
                employee.FullName,
                employee.EmployeeCode,
                employee.Position?.Title,
                employee.Department?.Name,
                employee.ProfilePictureUrl,
                $"{greeting}, {employee.FirstName}");

            var todayCard = await BuildTodayAsync(employee, today, now);
            var monthly = await BuildMonthlySummaryAsync(employee, today.Year, today.Month);

            // Company-wide events and those of the employee's own department.
            var events = (await _eventRepository.GetUpcomingAsync(20))
                .Where(e => e.DepartmentId == null || e.DepartmentId == employee.DepartmentId)
                .Take(5)
                .Select(e => new MobileUpcomingEventDto(e.Id, e.Title, e.StartDate, e.EndDate, e.Location ?? string.Empty, e.Type.ToString()))
                .ToList();

            // The section is non-nullable: with no active policy an empty entry (Guid.Empty) is sent.
            var policy = (await _policyRepository.GetActiveAsync())
                .OrderByDescending(p => p.UpdatedAt ?? p.CreatedAt)
                .FirstOrDefault();
            // The chosen policy is the one with the latest UpdatedAt, or CreatedAt when it was
            // never updated; the placeholder carries DateTime.MinValue as its date.
            var policyUpdate = policy is null
                ? new MobilePolicyUpdateDto(Guid.Empty, string.Empty, string.Empty, string.Empty, DateTime.MinValue)
                : new MobilePolicyUpdateDto(policy.Id, policy.Title, policy.Summary, policy.Category ?? string.Empty, policy.UpdatedAt ?? policy.CreatedAt);

            await _unitOfWork.SaveChangesAsync();
            return Result<MobileHomeDashboardDto>.Success(
                new MobileHomeDashboardDto(profile, todayCard, monthly, events, policyUpdate));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting mobile home dashboard for employee {EmployeeId}", employeeId);
            // Rethrown after logging, so callers get the exception rather than a Failure result.
            throw;
        }
    }

    /// <summary>
    /// Returns the same today card that the dashboard embeds, built from the tenant-local date and
    /// time.
    /// </summary>
    public async Task<Result<MobileTodayAttendanceDto>> GetTodayAttendanceAsync(Guid employeeId)
    {
        _logger.LogInformation("Getting today's attendance for employee {EmployeeId}", employeeId);

        var (employee, error) = await LoadEmployeeAsync(employeeId);
        if (employee is null)
        {
            return Result<MobileTodayAttendanceDto>.Failure(error!);
        }

        try
        {
            var today = await _tenantClock.GetLocalTodayAsync();
            var now = TrimToSeconds(await _tenantClock.GetLocalTimeOfDayAsync());
            var card = await BuildTodayAsync(employee, today, now);

            await _unitOfWork.SaveChangesAsync();
            return Result<MobileTodayAttendanceDto>.Success(card);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting today's attendance for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    /// <summary>
    /// Year and month are optional and each defaults on its own to the tenant-local current value;
    /// for example, month 3 with no year means March of this year.
    /// </summary>
    public async Task<Result<MobileMonthlySummaryDto>> GetMonthlySummaryAsync(Guid employeeId, int? year = null, int? month = null)
    {
        _logger.LogInformation("Getting monthly attendance summary for employee {EmployeeId}", employeeId);

        // Range checks run before the employee lookup, so a bad month fails without a repository
        // read.
        var monthError = ValidateMonth(year, month);
        if (monthError is not null)
        {
            return Result<MobileMonthlySummaryDto>.Failure(monthError);
        }

        var (employee, error) = await LoadEmployeeAsync(employeeId);
        if (employee is null)
        {
            return Result<MobileMonthlySummaryDto>.Failure(error!);
        }

        try
        {
            var today = await _tenantClock.GetLocalTodayAsync();
            var summary = await BuildMonthlySummaryAsync(employee, year ?? today.Year, month ?? today.Month);

            await _unitOfWork.SaveChangesAsync();
            return Result<MobileMonthlySummaryDto>.Success(summary);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting monthly attendance summary for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    public async Task<Result<MobileAttendanceCalendarDto>> GetCalendarAsync(Guid employeeId, int? year = null, int? month = null)
    {
        _logger.LogInformation("Getting attendance calendar for employee {EmployeeId}", employeeId);

        var monthError = ValidateMonth(year, month);
        if (monthError is not null)
        {
            return Result<MobileAttendanceCalendarDto>.Failure(monthError);
        }

        var (employee, error) = await LoadEmployeeAsync(employeeId);
        if (employee is null)
        {
            return Result<MobileAttendanceCalendarDto>.Failure(error!);
        }

        try
        {
            var today = await _tenantClock.GetLocalTodayAsync();
            // For year 2024 and month 2, from is 1 Feb 2024 and to is 29 Feb 2024: one month
            // ahead, then back one day.
            var from = new DateOnly(year ?? today.Year, month ?? today.Month, 1);
            var to = from.AddMonths(1).AddDays(-1);
            var (period, _) = await BuildPeriodAsync(employee, from, to);

            var days = period.Days.Select(d =>
            {
                var status = CalendarStatus(d);
                // A status name of "—" is sent as null; a working day that falls on a holiday also
                // gets the holiday flag.
                return new MobileAttendanceCalendarDayDto(
                    d.Date,
                    d.Date.Day,
                    status,
                    d.StatusName == "—" ? null : d.StatusName,
                    d.Kind == AttendancePeriodCalculator.DayKind.Holiday || d.IsHolidayWork,
                    d.Date == today,
                    DotColor(status));
            }).ToList();

            // Holidays are counted from the day kinds here; the other totals come straight from
            // the period.
            var summary = new MobileAttendanceCalendarSummaryDto(
                period.PresentDays,
                period.LateDays,
                period.AbsentDays,
                period.Days.Count(d => d.Kind == AttendancePeriodCalculator.DayKind.Holiday),
                period.LeaveDays,
                period.PendingDays);

            await _unitOfWork.SaveChangesAsync();
            return Result<MobileAttendanceCalendarDto>.Success(
                new MobileAttendanceCalendarDto(from.Year, from.Month, days, summary));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting attendance calendar for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    #endregion

    #region Location and punches

    /// <summary>
    /// Reports the containing or nearest office for a point without recording anything;
    /// out-of-range or non-finite coordinates fail before any office is read.
    /// </summary>
    public async Task<Result<LocationValidationResultDto>> ValidateLocationAsync(ValidateLocationDto dto)
    {
        _logger.LogInformation("Validating location {Latitude}, {Longitude}", dto.Latitude, dto.Longitude);

        if (!AreValidCoordinates(dto.Latitude, dto.Longitude))
        {
            return Result<LocationValidationResultDto>.Failure(InvalidCoordinatesMessage);
        }

        try
        {
            var location = await LocateAsync(dto.Latitude, dto.Longitude);
            await _unitOfWork.SaveChangesAsync();
            return Result<LocationValidationResultDto>.Success(location);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error validating location");
            throw;
        }
    }

    public async Task<Result<MobileCheckInResultDto>> CheckInAsync(Guid employeeId, MobileCheckInDto dto)
    {
        _logger.LogInformation("Mobile check-in for employee {EmployeeId}", employeeId);

        // requireActive makes inactive employees fail here before any row is read or written.
        var (employee, error) = await LoadEmployeeAsync(employeeId, requireActive: true);
        if (employee is null)
        {
            return Result<MobileCheckInResultDto>.Failure(error!);
        }

        try
        {
            var today = await _tenantClock.GetLocalTodayAsync();
            var now = TrimToSeconds(await _tenantClock.GetLocalTimeOfDayAsync());
            // A null result from the repository is treated as a day with no rows.
            var dayLogs = await _attendanceLogRepository.GetTrackedByEmployeeAndDateAsync(employeeId, today)
                ?? new List<AttendanceLog>();

            // One open segment at a time, as in AttendanceService; a new segment may follow a check-out.
            if (dayLogs.Any(IsOpen))
            {
                return Result<MobileCheckInResultDto>.Failure(
                    "You have already checked in today. Check out before checking in again.");
            }

            // When RequireInsideGeofence is false, a point outside every radius is still accepted,
            // and its note is marked as outside the office area.
            var (location, locationError) = await CheckGeofenceAsync(dto.Latitude, dto.Longitude, dto.RequireInsideGeofence);
            if (locationError is not null)
            {
                return Result<MobileCheckInResultDto>.Failure(locationError);
            }

            var place = PlaceName(location!, dto.LocationLabel);
            // The status and late minutes returned below are read from this row after
            // ScoreDayAsync has run over it.
            var log = new AttendanceLog
            {
                EmployeeId = employeeId,
                Date = today,
                CheckInTime = now,
                Status = AttendanceStatus.Present,
                Source = AttendanceLogSource.MOBILE_APP,
                Notes = AppendNote(
                    PunchNote(CheckInNote, place, location!.IsInsideAllowedArea),
                    string.IsNullOrWhiteSpace(dto.DeviceInfo) ? null : DeviceNote + dto.DeviceInfo.Trim())
            };

            // The new row is added before scoring so the day is scored with it; Append builds a
            // new list and leaves the fetched one unchanged.
            await _attendanceLogRepository.AddAsync(log);
            await ScoreDayAsync(employeeId, today, dayLogs.Append(log).ToList());

            _logger.LogInformation("Mobile check-in recorded: {LogId} for employee {EmployeeId}", log.Id, employeeId);

            await _unitOfWork.SaveChangesAsync();
            // The verification method is reported only when the punch fell inside an office
            // radius.
            return Result<MobileCheckInResultDto>.Success(new MobileCheckInResultDto(
                log.Id,
                today,
                now,
                FormatTime(now),
                FormatDate(today),
                place,
                dto.DeviceInfo,
                location.IsInsideAllowedArea ? dto.VerificationMethod.ToString() : null,
                log.Status,
                StatusName(log.Status),
                log.LateMinutes));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error recording mobile check-in for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    /// <summary>
    /// Closes today's open segment. Only rows dated tenant-local today are searched, so a check-in
    /// left open on an earlier date is not found, and the call fails as not checked in.
    /// </summary>
    public async Task<Result<MobileCheckOutResultDto>> CheckOutAsync(Guid employeeId, MobileCheckOutDto dto)
    {
        _logger.LogInformation("Mobile check-out for employee {EmployeeId}", employeeId);

        var (employee, error) = await LoadEmployeeAsync(employeeId, requireActive: true);
        if (employee is null)
        {
            return Result<MobileCheckOutResultDto>.Failure(error!);
        }

        try
        {
            var today = await _tenantClock.GetLocalTodayAsync();
            var now = TrimToSeconds(await _tenantClock.GetLocalTimeOfDayAsync());
            var dayLogs = await _attendanceLogRepository.GetTrackedByEmployeeAndDateAsync(employeeId, today)
                ?? new List<AttendanceLog>();

            // The first open row found is the one that gets closed.
            var open = dayLogs.FirstOrDefault(IsOpen);
            if (open is null)
            {
                return Result<MobileCheckOutResultDto>.Failure(
                    "Cannot check out before checking in. Check in first today.");
            }

            // A check-out at or before the check-in second is refused; for example, check-in at
            // 09:00:00 with now at 09:00:00 fails.
            if (now <= open.CheckInTime!.Value)
            {
                return Result<MobileCheckOutResultDto>.Failure("Check-out time must be after check-in time");
            }

            var (location, locationError) = await CheckGeofenceAsync(dto.Latitude, dto.Longitude, dto.RequireInsideGeofence);
            if (locationError is not null)
            {
                return Result<MobileCheckOutResultDto>.Failure(locationError);
            }

            var place = PlaceName(location!, dto.LocationLabel);
            open.CheckOutTime = now;
            // Device text is added only when the row's notes hold no Device segment yet, so a row
            // punched in and out through these methods reads, for example, "Mobile check-in at HQ
            // (GPS verified); Device: X; Mobile check-out at HQ (GPS verified)".
            open.Notes = AppendNote(open.Notes, AppendNote(
                PunchNote(CheckOutNote, place, location!.IsInsideAllowedArea),
                string.IsNullOrWhiteSpace(dto.DeviceInfo) || open.Notes?.Contains(DeviceNote) == true
                    ? null
                    : DeviceNote + dto.DeviceInfo.Trim()));

            // The day is scored after CheckOutTime is set, and the break in the bounds it used is
            // deducted when worked hours are computed over all of the day's rows.
            var bounds = await ScoreDayAsync(employeeId, today, dayLogs);
            var worked = AttendancePeriodCalculator.BuildPunchData(dayLogs, PositiveBreak(bounds)).WorkedHours;

            _logger.LogInformation("Mobile check-out recorded: {LogId} for employee {EmployeeId}", open.Id, employeeId);

            await _unitOfWork.SaveChangesAsync();
            // Early departure on this row changes only the reported status to EarlyLeave; the
            // stored Status is left as it was.
            var status = open.EarlyDepartureMinutes > 0 ? AttendanceStatus.EarlyLeave : open.Status;
            return Result<MobileCheckOutResultDto>.Success(new MobileCheckOutResultDto(
                open.Id,
                today,
                open.CheckInTime!.Value,
                now,
                FormatTime(now),
                FormatHours(worked),
                worked,
                place,
                status,
                StatusName(status),
                open.EarlyDepartureMinutes,
                open.OvertimeMinutes));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error recording mobile check-out for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    #endregion

    #region History and day details

    public async Task<Result<PagedResult<MobileAttendanceHistoryItemDto>>> GetHistoryAsync(
        Guid employeeId, MobileAttendanceHistoryFilterDto filter)
    {
        _logger.LogInformation("Getting attendance history for employee {EmployeeId}", employeeId);

        var monthError = ValidateMonth(filter.Year, filter.Month);
        if (monthError is not null)
        {
            return Result<PagedResult<MobileAttendanceHistoryItemDto>>.Failure(monthError);
        }

        var (employee, error) = await LoadEmployeeAsync(employeeId);
        if (employee is null)
        {
            return Result<PagedResult<MobileAttendanceHistoryItemDto>>.Failure(error!);
        }

        try
        {
            // Explicit bounds win; otherwise the given (or current) month.
            var today = await _tenantClock.GetLocalTodayAsync();
            // Year and month only choose the default window, and an explicit From or To replaces
            // that end; for example, Month=5 with From=3 May and no To covers 3 May to 31 May.
            var monthStart = new DateOnly(filter.Year ?? today.Year, filter.Month ?? today.Month, 1);
            var from = filter.From ?? monthStart;
            var to = filter.To ?? monthStart.AddMonths(1).AddDays(-1);
            if (from > to)
            {
                return Result<PagedResult<MobileAttendanceHistoryItemDto>>.Failure(
                    "Start date must be before or equal to end date");
            }

            // Paging follows the other mobile services: a page below 1 becomes 1, sizes outside
            // 1..100 fall back to 20.
            var page = filter.Page < 1 ? 1 : filter.Page;
            var pageSize = filter.PageSize is < 1 or > 100 ? 20 : filter.PageSize;

            // Produces one item per date that has logs; days without any log do not appear.
            var logs = await _attendanceLogRepository.GetByEmployeeAndDateRangeAsync(employeeId, from, to);
            // The status filter tests each date's primary-row status after grouping, and paging
            // happens in memory afterwards, so the total count is the number of filtered dates.
            var items = logs
                .GroupBy(l => l.Date)
                .Select(g => MapHistoryItem(g.ToList()))
                .Where(i => filter.Status is null || i.Status == filter.Status)
                .OrderByDescending(i => i.Date)
                .ToList();

            // Page 3 with size 20 skips 40 items; a page past the end gives an empty list that
            // still carries the full count.
            var pageItems = items.Skip((page - 1) * pageSize).Take(pageSize).ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<MobileAttendanceHistoryItemDto>>.Success(
                new PagedResult<MobileAttendanceHistoryItemDto>(pageItems, items.Count, page, pageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting attendance history for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    /// <summary>
    /// Builds a timeline for one date from its punches, plus the shift start and end when the date
    /// is a working day, along with a summary of hours, break, overtime and late minutes.
    /// </summary>
    public async Task<Result<MobileDayDetailsDto>> GetDayDetailsAsync(Guid employeeId, DateOnly? date = null)
    {
        _logger.LogInformation("Getting attendance day details for employee {EmployeeId}", employeeId);

        var (employee, error) = await LoadEmployeeAsync(employeeId);
        if (employee is null)
        {
            return Result<MobileDayDetailsDto>.Failure(error!);
        }

        try
        {
            // Any date can be requested; when none is given, tenant-local today is used.
            var targetDate = date ?? await _tenantClock.GetLocalTodayAsync();
            var (period, logs) = await BuildPeriodAsync(employee, targetDate, targetDate);
            // Days[0] relies on the one-date period holding exactly that date.
            var day = period.Days[0];
            var (shiftBounds, shiftName) = await ResolveShiftAsync(employee, targetDate);

            // Rows are ordered by check-in, or by check-out for a row that has no check-in.
            var ordered = logs.OrderBy(l => l.CheckInTime ?? l.CheckOutTime).ToList();
            var offices = await _officeLocationRepository.GetActiveAsync();
            var events = new List<MobileAttendanceTimelineEventDto>();
            foreach (var log in ordered)
            {
                if (log.CheckInTime is { } checkIn)
                {
                    var (place, verified) = ParsePlace(log.Notes, CheckInNote);
                    events.Add(new MobileAttendanceTimelineEventDto(
                        MobileAttendanceTimelineEventType.CheckIn, "Check In", checkIn, FormatTime(checkIn),
                        place, verified, log.LateMinutes > 0 ? $"Late {FormatMinutes(log.LateMinutes)}" : "On Time"));
                }

                if (log.CheckOutTime is { } checkOut)
                {
                    var (place, verified) = ParsePlace(log.Notes, CheckOutNote);
                    // Early departure takes precedence over overtime in the label; 15 early
                    // minutes show "Left Early 15m" even if overtime is also recorded.
                    var punctuality = log.EarlyDepartureMinutes > 0 ? $"Left Early {FormatMinutes(log.EarlyDepartureMinutes)}"
                        : log.OvertimeMinutes > 0 ? $"Overtime {FormatMinutes(log.OvertimeMinutes)}"
                        : "On Time";
                    events.Add(new MobileAttendanceTimelineEventDto(
                        MobileAttendanceTimelineEventType.CheckOut, "Check Out", checkOut, FormatTime(checkOut),
                        place, verified, punctuality));
                }
            }

            // Shift markers are added only when a real schedule exists and the day is not a
            // non-working day.
            if (shiftBounds is not null && day.Kind != AttendancePeriodCalculator.DayKind.NonWorking)
            {
                events.Add(new MobileAttendanceTimelineEventDto(
                    MobileAttendanceTimelineEventType.ShiftStart, "Shift Start", shiftBounds.StartTime,
                    FormatTime(shiftBounds.StartTime), null, false, "Scheduled", IsScheduled: true));
                events.Add(new MobileAttendanceTimelineEventDto(
                    MobileAttendanceTimelineEventType.ShiftEnd, "Shift End", shiftBounds.EndTime,
                    FormatTime(shiftBounds.EndTime), null, false, "Scheduled", IsScheduled: true));
            }

            var totalHours = day.WorkedHours ?? 0;
            // A break is shown only when some time was worked and the shift's break is positive;
            // otherwise it is 0.
            var breakHours = totalHours > 0 && PositiveBreak(shiftBounds) is { } breakDuration ? breakDuration.TotalHours : 0;
            var overtime = logs.Sum(l => l.OvertimeMinutes);
            var late = logs.Sum(l => l.LateMinutes);
            var summary = new MobileDaySummaryDto(
                totalHours, FormatHours(totalHours),
                breakHours, FormatHours(breakHours),
                overtime, FormatMinutes(overtime),
                late, FormatMinutes(late));

            // The location shown is taken from the first ordered row that has a check-in.
            var first = ordered.FirstOrDefault(l => l.CheckInTime.HasValue);
            var (locationName, locationVerified) = ParsePlace(first?.Notes, CheckInNote);
            var notes = string.Join(NoteSeparator, ordered.Select(l => l.Notes).Where(n => !string.IsNullOrWhiteSpace(n)));

            await _unitOfWork.SaveChangesAsync();
            // The address is found by matching the parsed place name against an active office's
            // name, so a typed label, a coordinate place or a renamed office gives no address; the
            // device is taken from the first row that has one.
            return Result<MobileDayDetailsDto>.Success(new MobileDayDetailsDto(
                targetDate,
                targetDate.ToString("dddd, dd MMMM yyyy", CultureInfo.InvariantCulture),
                day.Kind.ToString(),
                day.StatusName,
                day.LogStatus,
                events.OrderBy(e => e.Time).ToList(),
                summary,
                locationName,
                offices.FirstOrDefault(o => o.Name == locationName)?.Address,
                locationVerified,
                string.IsNullOrEmpty(notes) ? null : notes,
                ordered.Select(l => ParseDevice(l.Notes)).FirstOrDefault(d => d is not null),
                shiftBounds?.StartTime,
                shiftBounds?.EndTime,
                shiftName));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting attendance day details for employee {EmployeeId}", employeeId);
            throw;
        }
    }

    #endregion

    #region Builders

    private async Task<MobileTodayAttendanceDto> BuildTodayAsync(Employee employee, DateOnly today, TimeSpan now)
    {
        var logs = await _attendanceLogRepository.GetByEmployeeAndDateRangeAsync(employee.Id, today, today);
        var (shiftBounds, shiftName) = await ResolveShiftAsync(employee, today);
        var breakDuration = PositiveBreak(shiftBounds);
        // Closed segments go to BuildPunchData with the shift's positive break, if any.
        var punch = AttendancePeriodCalculator.BuildPunchData(logs, breakDuration);

        var open = logs.FirstOrDefault(IsOpen);
        // An open segment means checked in; otherwise any displayed check-in means checked out;
        // otherwise not checked in.
        var punchStatus = open is not null ? MobileAttendancePunchStatus.CheckedIn
            : punch.DisplayCheckIn.HasValue ? MobileAttendancePunchStatus.CheckedOut
            : MobileAttendancePunchStatus.NotCheckedIn;

        // Closed segments (less the break) plus the running one.
        var running = open is not null && now > open.CheckInTime!.Value ? (now - open.CheckInTime.Value).TotalHours : 0;
        // The running segment counts only when now is after its check-in; for example, 3.5 closed
        // hours plus an open segment since 13:00 at 14:30 gives 5.0. The value stays null while
        // there is no displayed check-in.
        double? workingHours = punch.DisplayCheckIn.HasValue ? Math.Round(punch.WorkedHours + running, 2) : null;
        var overtime = logs.Sum(l => l.OvertimeMinutes);
        var late = logs.Sum(l => l.LateMinutes);

        var first = logs.Where(l => l.CheckInTime.HasValue).MinBy(l => l.CheckInTime);
        var (locationName, locationVerified) = ParsePlace(first?.Notes, CheckInNote);
        // Active offices are read only when a place was parsed from the first check-in's notes.
        var address = locationName is null
            ? null
            : (await _officeLocationRepository.GetActiveAsync()).FirstOrDefault(o => o.Name == locationName)?.Address;

        // Check-out is shown only when no segment is open, and the hh:mm:ss timer text appears
        // only while checked in; for example, 5.25 hours shows as 05:15:00.
        return new MobileTodayAttendanceDto(
            punchStatus,
            punchStatus switch
            {
                MobileAttendancePunchStatus.CheckedIn => "Checked In",
                MobileAttendancePunchStatus.CheckedOut => "Checked Out",
                _ => "Not Checked In"
            },
            today,
            punch.DisplayCheckIn,
            open is null ? punch.DisplayCheckOut : null,
            workingHours is null ? null : FormatHours(workingHours.Value),
            workingHours,
            open is null ? null : TimeSpan.FromHours(workingHours ?? 0).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture),
            breakDuration is null ? null : FormatHours(breakDuration.Value.TotalHours),
            breakDuration?.TotalHours,
            overtime > 0 ? FormatMinutes(overtime) : null,
            overtime,
            punch.DisplayCheckIn.HasValue ? (late > 0 ? "Late" : "On Time") : null,
            late,
            shiftBounds?.StartTime,
            shiftBounds?.EndTime,
            shiftBounds is null ? null : FormatTime(shiftBounds.StartTime),
            shiftBounds is null ? null : FormatTime(shiftBounds.EndTime),
            shiftBounds is null ? null : $"{FormatTime(shiftBounds.StartTime)} - {FormatTime(shiftBounds.EndTime)}",
            shiftName,
            locationName,
            address,
            locationVerified,
            CanCheckIn: open is null,
            CanCheckOut: open is not null);
    }

    /// <summary>
    /// Early leaves are counted as distinct dates with any row that has early departure minutes, so
    /// two such rows on one date count once.
    /// </summary>
    private async Task<MobileMonthlySummaryDto> BuildMonthlySummaryAsync(Employee employee, int year, int month)
    {
        var from = new DateOnly(year, month, 1);
        var to = from.AddMonths(1).AddDays(-1);
        var (period, logs) = await BuildPeriodAsync(employee, from, to);

        return new MobileMonthlySummaryDto(
            year,
            month,
            period.PresentDays,
            period.LateDays,
            logs.Where(l => l.EarlyDepartureMinutes > 0).Select(l => l.Date).Distinct().Count(),
            period.AbsentDays,
            period.Days.Count(d => d.Kind == AttendancePeriodCalculator.DayKind.Holiday),
            period.LeaveDays,
            period.PendingDays,
            period.TotalWorkedHours);
    }

    /// <summary>
    /// The same day classification as AttendanceService's employee summary: shift bounds and
    /// working days per date, holidays, approved leave, tenant-local today.
    /// </summary>
    private async Task<(AttendancePeriodCalculator.PeriodSummary Period, List<AttendanceLog> Logs)> BuildPeriodAsync(
        Employee employee, DateOnly from, DateOnly to)
    {
        var logs = await _attendanceLogRepository.GetByEmployeeAndDateRangeAsync(employee.Id, from, to);
        var companyProfile = await _companyProfileRepository.GetAsync();
        // With no company profile, an empty business-hours list goes to ResolveWorkingDays and to
        // both map builders.
        var businessHours = companyProfile != null
            ? await _companyProfileRepository.GetBusinessHoursAsync(companyProfile.Id)
            : new List<BusinessHours>();
        var defaultWorkingDays = AttendancePeriodCalculator.ResolveWorkingDays(businessHours);

        var shiftBoundsMap = await AttendancePeriodBuildHelper.BuildShiftBoundsMapAsync(
            _effectiveShiftResolver, employee.Id, from, to, businessHours);
        var workingDaysMap = await AttendancePeriodBuildHelper.BuildWorkingDaysMapAsync(
            _effectiveShiftResolver, employee.Id, from, to, businessHours);
        var punchesByDate = AttendancePeriodBuildHelper.BuildPunchesByDate(logs, shiftBoundsMap);

        var holidays = await _holidayRepository.GetByDateRangeAsync(from, to);
        // Holidays are reduced to a set of dates, so two holidays on the same date count as one.
        var holidayDates = holidays.Select(h => h.Date).ToHashSet();

        var approvedLeaves = await _leaveRequestRepository.GetApprovedOverlappingForEmployeeAsync(employee.Id, from, to);
        var leaveByDate = AttendancePeriodCalculator.ExpandApprovedLeave(approvedLeaves, from, to);

        // The tenant clock is read here again rather than taken from the caller; the calculator
        // receives it together with the hire and termination dates.
        var localToday = await _tenantClock.GetLocalTodayAsync();
        var localTime = await _tenantClock.GetLocalTimeOfDayAsync();
        // The working-days map is passed only when it has entries; otherwise null is handed to
        // Build.
        var period = AttendancePeriodCalculator.Build(
            from, to, localToday, localTime, punchesByDate, defaultWorkingDays, holidayDates, leaveByDate,
            shiftBoundsMap, workingDaysMap.Count > 0 ? workingDaysMap : null,
            employee.HireDate, employee.TerminationDate);
        return (period, logs);
    }

    /// <summary>
    /// The effective shift of the date and its name; null bounds when neither a shift nor the
    /// company's business hours give one (the resolver's whole-day fallback).
    /// </summary>
    private async Task<(ShiftScheduleBounds? Bounds, string? Name)> ResolveShiftAsync(Employee employee, DateOnly date)
    {
        var (shiftStartDate, bounds) = await _effectiveShiftResolver.ResolveForAttendanceDateAsync(employee.Id, date);
        if (bounds == ShiftScheduleBounds.EndOfDayFallback())
        {
            return (null, null);
        }

        // Assignments are looked up on the shift start date the resolver returned. The last one
        // with a WorkShift gives the name, else the employee's own shift if it is active.
        var assignment = (await _effectiveShiftResolver.GetAssignmentsOverlappingAsync(employee.Id, shiftStartDate, shiftStartDate))
            .LastOrDefault(a => a.WorkShift is not null);
        var name = assignment?.WorkShift?.Name
                   ?? (employee.WorkShift?.IsActive == true ? employee.WorkShift.Name : null);
        return (bounds, name);
    }

    /// <summary>
    /// Scores the day's rows against the effective shift of the date, as AttendanceService does
    /// after each punch, and returns the bounds used.
    /// </summary>
    private async Task<ShiftScheduleBounds> ScoreDayAsync(Guid employeeId, DateOnly date, List<AttendanceLog> dayLogs)
    {
        // Every row of the day, including one just added on check-in, is written back through
        // UpdateAsync after the late and overtime pass.
        var bounds = await AttendancePeriodBuildHelper.ResolveBoundsForLogDateAsync(_effectiveShiftResolver, employeeId, date);
        AttendancePunchCalculator.ApplyDayLateAndOvertime(dayLogs, bounds);
        foreach (var log in dayLogs)
        {
            await _attendanceLogRepository.UpdateAsync(log);
        }

        return bounds;
    }

    /// <summary>
    /// Collapses one date's rows into one history line: earliest check-in, latest check-out unless
    /// a segment is still open, and hours summed over rows with positive TotalHours. For example,
    /// rows with TotalHours 3 and 4 give "7h 00m".
    /// </summary>
    private static MobileAttendanceHistoryItemDto MapHistoryItem(List<AttendanceLog> dayLogs)
    {
        var ordered = dayLogs.OrderBy(l => l.CheckInTime ?? l.CheckOutTime).ToList();
        // The primary row supplies id, status and place; GroupBy never yields an empty group, so
        // ordered[0] exists.
        var primary = ordered.FirstOrDefault(l => l.CheckInTime.HasValue) ?? ordered[0];
        // Min and Max skip null times and give null only when no row has one.
        var checkIn = ordered.Min(l => l.CheckInTime);
        var checkOut = ordered.Any(IsOpen) ? null : ordered.Max(l => l.CheckOutTime);
        var closed = ordered.Where(l => l.TotalHours is > 0).ToList();
        double? totalHours = closed.Count > 0 ? Math.Round(closed.Sum(l => l.TotalHours!.Value), 2) : null;
        var (place, _) = ParsePlace(primary.Notes, CheckInNote);

        // When no place is parsed, mobile rows show "Mobile app" and all other rows show "Recorded
        // by HR".
        return new MobileAttendanceHistoryItemDto(
            primary.Id,
            primary.Date,
            primary.Date.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture),
            primary.Date.ToString("dd MMM", CultureInfo.InvariantCulture),
            checkIn,
            checkOut,
            $"{(checkIn is { } i ? FormatTime(i) : "--:--")} - {(checkOut is { } o ? FormatTime(o) : "--:--")}",
            totalHours,
            totalHours is null ? "--" : FormatHours(totalHours.Value),
            primary.Status,
            StatusName(primary.Status),
            place ?? (primary.Source == AttendanceLogSource.MOBILE_APP ? "Mobile app" : "Recorded by HR"),
            ordered.Sum(l => l.LateMinutes),
            ordered.Sum(l => l.EarlyDepartureMinutes));
    }

    #endregion

    #region Location helpers

    private const string InvalidCoordinatesMessage =
        "Invalid coordinates: latitude must be between -90 and 90 and longitude between -180 and 180";

    /// <summary>
    /// NaN and infinities fail; the poles and the ±180 meridian are accepted.
    /// </summary>
    private static bool AreValidCoordinates(double latitude, double longitude) =>
        double.IsFinite(latitude) && double.IsFinite(longitude)
        && latitude is >= -90 and <= 90 && longitude is >= -180 and <= 180;

    /// <summary>
    /// Picks an office whose radius contains the point (the nearest of them), else the nearest
    /// office; (0, 0) is what a device without a fix reports, so it counts as GPS off.
    /// </summary>
    private async Task<LocationValidationResultDto> LocateAsync(double latitude, double longitude)
    {
        var offices = await _officeLocationRepository.GetActiveAsync();
        // Offices whose radius contains the point sort first (key 0), then by distance. For
        // example, office A is 80 m away with a 50 m radius and office B is 120 m away with a 200
        // m radius: B is chosen because it is inside.
        var match = offices
            .Select(o => (Office: o, Distance: DistanceMeters(latitude, longitude, o.Latitude, o.Longitude)))
            .OrderBy(x => x.Distance <= x.Office.RadiusMeters ? 0 : 1)
            .ThenBy(x => x.Distance)
            .FirstOrDefault();
        // With no active offices, FirstOrDefault yields a default tuple whose Office is null,
        // giving not-inside and null office fields.
        var office = match.Office;

        // GpsActive is false only for exactly (0, 0); the nearest office and distance are still
        // reported in that case.
        return new LocationValidationResultDto(
            office is not null && match.Distance <= office.RadiusMeters,
            !(latitude == 0 && longitude == 0),
            office?.Id,
            office?.Name,
            office?.Address,
            office is null ? null : Math.Round(match.Distance, 1),
            latitude,
            longitude);
    }

    /// <summary>
    /// The location of a punch, or the reason it is refused: bad coordinates always; with the
    /// geofence required, GPS off, no office configured, or outside every office radius.
    /// </summary>
    private async Task<(LocationValidationResultDto? Location, string? Error)> CheckGeofenceAsync(
        double latitude, double longitude, bool requireInside)
    {
        if (!AreValidCoordinates(latitude, longitude))
        {
            return (null, InvalidCoordinatesMessage);
        }

        var location = await LocateAsync(latitude, longitude);
        // The order of checks decides the message: not required or inside passes, then (0, 0) is
        // refused, then a missing office, then the distance.
        if (!requireInside || location.IsInsideAllowedArea)
        {
            return (location, null);
        }

        if (!location.GpsActive)
        {
            return (null, "Your location is not available. Turn on GPS and try again.");
        }

        if (location.OfficeLocationId is null)
        {
            return (null, "No office location is configured for attendance. Ask HR to add one.");
        }

        // N0 rounds to whole metres with the current culture's digit grouping; for example, 1234.4
        // shows as 1,234 under an English culture.
        return (null,
            $"You are outside the allowed office area: {location.OfficeLocationName} is {location.DistanceMeters:N0} m away.");
    }

    /// <summary>
    /// Haversine great-circle distance; Math.Min(1, …) keeps a rounding overshoot above 1 from
    /// turning Asin into NaN. One degree of latitude comes to about 111,195 m.
    /// </summary>
    private static double DistanceMeters(double lat1, double lon1, double lat2, double lon2)
    {
        static double Radians(double degrees) => degrees * Math.PI / 180;

        var dLat = Radians(lat2 - lat1);
        var dLon = Radians(lon2 - lon1);
        var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 2 * EarthRadiusMeters * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }

    /// <summary>
    /// Inside a radius, the office name is used; outside, the trimmed label, else the coordinates
    /// to five decimals in invariant culture, such as "30.04440, 31.23570".
    /// </summary>
    private static string PlaceName(LocationValidationResultDto location, string? label) =>
        location.IsInsideAllowedArea
            ? location.OfficeLocationName!
            : !string.IsNullOrWhiteSpace(label)
                ? label.Trim()
                : string.Create(CultureInfo.InvariantCulture, $"{location.Latitude:F5}, {location.Longitude:F5}");

    /// <summary>
    /// For example, "Mobile check-in at HQ (GPS verified)" or "Mobile check-out at Site 2 (outside
    /// office area)".
    /// </summary>
    private static string PunchNote(string prefix, string place, bool verified) =>
        prefix + place + (verified ? VerifiedNote : OutsideNote);

    /// <summary>
    /// A blank addition leaves the notes as they are, even null; blank notes are replaced by the
    /// addition; otherwise the two are joined with "; ".
    /// </summary>
    private static string? AppendNote(string? notes, string? addition) =>
        string.IsNullOrWhiteSpace(addition) ? notes
        : string.IsNullOrWhiteSpace(notes) ? addition
        : notes + NoteSeparator + addition;

    /// <summary>
    /// Only the first segment with the prefix is used. The verified suffix gives true, the outside
    /// suffix gives false, and a segment with neither keeps its full text as the place, unverified.
    /// </summary>
    private static (string? Place, bool Verified) ParsePlace(string? notes, string prefix)
    {
        var segment = FindSegment(notes, prefix);
        if (segment is null) return (null, false);
        if (segment.EndsWith(VerifiedNote, StringComparison.Ordinal)) return (segment[..^VerifiedNote.Length], true);
        if (segment.EndsWith(OutsideNote, StringComparison.Ordinal)) return (segment[..^OutsideNote.Length], false);
        return (segment, false);
    }

    private static string? ParseDevice(string? notes) => FindSegment(notes, DeviceNote);

    /// <summary>
    /// Matching is ordinal and case-sensitive on each "; "-separated segment, and the prefix is cut
    /// off the returned text.
    /// </summary>
    private static string? FindSegment(string? notes, string prefix) =>
        notes?.Split(NoteSeparator)
            .FirstOrDefault(s => s.StartsWith(prefix, StringComparison.Ordinal))?[prefix.Length..];

    #endregion

    #region Small helpers

    /// <summary>
    /// Returns either the employee or a message, never both. An empty id fails before any
    /// repository call, and an inactive employee fails only when requireActive is set.
    /// </summary>
    private async Task<(Employee? Employee, string? Error)> LoadEmployeeAsync(Guid employeeId, bool requireActive = false)
    {
        if (employeeId == Guid.Empty)
        {
            return (null, "Employee ID cannot be empty");
        }

        var employee = await _employeeRepository.GetWithDetailsAsync(employeeId);
        if (employee is null)
        {
            return (null, $"Employee with ID '{employeeId}' not found");
        }

        if (requireActive && !employee.IsActive)
        {
            return (null, "Cannot log attendance for inactive employees");
        }

        return (employee, null);
    }

    /// <summary>
    /// Null values pass. Capping the year at 9998 keeps AddMonths(1) on a December start inside
    /// DateOnly's last year, 9999.
    /// </summary>
    private static string? ValidateMonth(int? year, int? month)
    {
        if (month is < 1 or > 12) return "Month must be between 1 and 12";
        if (year is < 2000 or > 9998) return "Year must be between 2000 and 9998";
        return null;
    }

    /// <summary>
    /// A row with a check-in and no check-out is an open segment; a row with only a check-out is
    /// not.
    /// </summary>
    private static bool IsOpen(AttendanceLog log) => log.CheckInTime.HasValue && !log.CheckOutTime.HasValue;

    /// <summary>
    /// A zero or negative break becomes null, so no break is deducted or shown.
    /// </summary>
    private static TimeSpan? PositiveBreak(ShiftScheduleBounds? bounds) =>
        bounds?.BreakDuration is { TotalMinutes: > 0 } breakDuration ? breakDuration : null;

    /// <summary>
    /// Drops fractions of a second and any day component; 13:45:12.789 becomes 13:45:12.
    /// </summary>
    private static TimeSpan TrimToSeconds(TimeSpan time) => new(time.Hours, time.Minutes, time.Seconds);

    /// <summary>
    /// Late takes precedence over the logged status on present days; day kinds not listed, such as
    /// non-working days, get no status.
    /// </summary>
    private static AttendanceStatus? CalendarStatus(AttendancePeriodCalculator.DayResult day) => day.Kind switch
    {
        AttendancePeriodCalculator.DayKind.Present => day.IsLate ? AttendanceStatus.Late : day.LogStatus ?? AttendanceStatus.Present,
        AttendancePeriodCalculator.DayKind.Absent => AttendanceStatus.Absent,
        AttendancePeriodCalculator.DayKind.Leave => AttendanceStatus.Leave,
        AttendancePeriodCalculator.DayKind.Holiday => AttendanceStatus.Holiday,
        _ => null
    };

    /// <summary>
    /// A null status gets no dot; any status not listed gets the last colour.
    /// </summary>
    private static string? DotColor(AttendanceStatus? status) => status switch
    {
        AttendanceStatus.Late => "#F59E0B",
        AttendanceStatus.Absent => "#EF4444",
        AttendanceStatus.Leave => "#3B82F6",
        AttendanceStatus.Holiday => "#8B5CF6",
        null => null,
        _ => "#22C55E"
    };

    /// <summary>
    /// Statuses without a label here fall back to their enum name.
    /// </summary>
    private static string StatusName(AttendanceStatus status) => status switch
    {
        AttendanceStatus.Present => "Present",
        AttendanceStatus.Late => "Late",
        AttendanceStatus.EarlyLeave => "Early Leave",
        AttendanceStatus.HalfDay => "Half Day",
        AttendanceStatus.WorkFromHome => "Work From Home",
        AttendanceStatus.Leave => "On Leave",
        AttendanceStatus.Absent => "Absent",
        AttendanceStatus.Holiday => "Holiday",
        _ => status.ToString()
    };

    /// <summary>
    /// Twelve-hour invariant format; 13:05 gives "01:05 PM".
    /// </summary>
    private static string FormatTime(TimeSpan time) =>
        DateTime.MinValue.Add(time).ToString("hh:mm tt", CultureInfo.InvariantCulture);

    private static string FormatDate(DateOnly date) =>
        date.ToString("dddd, dd/MM/yyyy", CultureInfo.InvariantCulture);

    /// <summary>
    /// Rounds to whole minutes before splitting, so 1.999 hours gives "2h 00m" rather than "1h
    /// 60m"; 7.5 gives "7h 30m".
    /// </summary>
    private static string FormatHours(double hours)
    {
        var minutes = (int)Math.Round(hours * 60);
        return $"{minutes / 60}h {minutes % 60:D2}m";
    }

    /// <summary>
    /// Below an hour only minutes are shown: 45 gives "45m" and 135 gives "2h 15m".
    /// </summary>
    private static string FormatMinutes(int minutes) =>
        minutes >= 60 ? $"{minutes / 60}h {minutes % 60:D2}m" : $"{minutes}m";

    #endregion
}
