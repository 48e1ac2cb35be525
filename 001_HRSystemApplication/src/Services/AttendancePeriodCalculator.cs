/*
 * Turns attendance logs, approved leave, holidays, working-day schedules and employment dates into
 * one classification per calendar day and a set of period totals. BuildPunchData,
 * ExpandApprovedLeave and ResolveWorkingDays produce the per-date values that Build takes. Build
 * walks every date from start to end and fills in fallback shift bounds where none are given. It
 * uses assignment working days where present and can re-derive lateness from the shift before
 * passing each date to ResolveDay. ResolveDay runs ordered checks that pick one DayKind and a set
 * of fractional credits. The summary adds credits only for days in the scheduled partition, so
 * weekends, holidays, non-employment and future dates never change present, leave, absent or
 * pending totals.
 */
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Services;

/// <summary>
/// Classifies attendance for every calendar day in a range using working days,
/// time-aware <see cref="ShiftScheduleBounds"/>, public holidays, employee
/// hire/termination dates, and resolved leave requests.
/// </summary>
public static class AttendancePeriodCalculator
{
    /// <summary>
    /// ResolveDay assigns one of these per date, and the order of its checks, not these numeric
    /// values, decides which kind wins.
    /// </summary>
    public enum DayKind
    {
        NonWorking = 0,
        Holiday = 1,
        NotEmployed = 2,
        Leave = 3,
        Present = 4,
        Pending = 5,
        Absent = 6,
    }

    /// <summary>
    /// ExpandApprovedLeave sets IsHalfDay only for half-day requests whose start and end dates
    /// match, and sets IsUnpaid for unpaid-category requests.
    /// </summary>
    public sealed record LeaveDayInfo(bool IsHalfDay, bool IsUnpaid = false);

    /// <summary>
    /// Day summary from BuildPunchData: earliest check-in and latest check-out across all pairs,
    /// summed closed-pair hours, and whether any pair is still open.
    /// </summary>
    public sealed record DayPunchData(
        AttendanceStatus? PrimaryStatus,
        TimeSpan? DisplayCheckIn,
        TimeSpan? DisplayCheckOut,
        bool IsLate,
        double WorkedHours,
        double? ShiftSpanHours,
        bool HasOpenCheckIn);

    /// <summary>
    /// The credit fields hold this day's share of the period totals and are added only when
    /// CountsTowardScheduledPartition is true. In every branch they sum to 0 or 1, e.g. a paid
    /// half-day leave with a check-in gives 0.5 present and 0.5 leave.
    /// </summary>
    public sealed record DayResult(
        DateOnly Date,
        DayKind Kind,
        string StatusName,
        AttendanceStatus? LogStatus,
        TimeSpan? CheckInTime,
        TimeSpan? CheckOutTime,
        double? WorkedHours,
        double? ShiftSpanHours,
        bool IsLate,
        bool IsHolidayWork,
        bool CountsTowardScheduledPartition,
        decimal PresentCredit,
        decimal LeaveCredit,
        decimal AbsentCredit,
        decimal PendingCredit,
        decimal UnpaidLeaveCredit = 0m);

    /// <summary>
    /// LateDays is a whole-day count of present days flagged late; TotalWorkedHours is rounded to
    /// two decimals and includes hours worked on holidays.
    /// </summary>
    public sealed record PeriodSummary(
        decimal PresentDays,
        decimal AbsentDays,
        int LateDays,
        decimal LeaveDays,
        decimal PendingDays,
        decimal TotalWorkedHours,
        IReadOnlyList<DayResult> Days,
        decimal UnpaidLeaveDays = 0m);

    /// <summary>Scheduled work days when an employee has no tenant working-day rows configured.</summary>
    private static readonly HashSet<DayOfWeek> DefaultWorkingDays =
    [
        DayOfWeek.Sunday,
        DayOfWeek.Monday,
        DayOfWeek.Tuesday,
        DayOfWeek.Wednesday,
        DayOfWeek.Thursday,
    ];

    /// <summary>
    /// Leave, Absent and Holiday are not in this set, and ResolveDay passes Present in place of a
    /// missing status, so a status-less log counts as attendance.
    /// </summary>
    public static bool IsPresentStatus(AttendanceStatus status) =>
        status is AttendanceStatus.Present
            or AttendanceStatus.Late
            or AttendanceStatus.HalfDay
            or AttendanceStatus.WorkFromHome
            or AttendanceStatus.EarlyLeave;

    /// <summary>
    /// Resolves working days from tenant <see cref="BusinessHours"/>; falls back to the default set when none are marked working.
    /// </summary>
    public static HashSet<DayOfWeek> ResolveWorkingDays(IEnumerable<BusinessHours>? businessHours)
    {
        // Null input is treated as empty, days not marked working are dropped, and duplicate
        // weekdays collapse in the set.
        var scheduled = (businessHours ?? Array.Empty<BusinessHours>())
            .Where(b => b.IsWorkingDay)
            .Select(b => b.DayOfWeek)
            .ToHashSet();

        // A new copy of the defaults is returned so a caller can change the result without
        // altering the shared static set.
        return scheduled.Count == 0
            ? new HashSet<DayOfWeek>(DefaultWorkingDays)
            : scheduled;
    }

    /// <summary>
    /// Resolves per-assignment working days: assignment mask wins when non-zero, else tenant schedule.
    /// </summary>
    public static HashSet<DayOfWeek> ResolveWorkingDays(
        IEnumerable<BusinessHours>? businessHours,
        int assignmentWorkingDaysMask)
    {
        // A mask with any bit set replaces the tenant schedule entirely rather than merging with
        // it.
        if (WorkingDayMask.HasAny(assignmentWorkingDaysMask))
            return WorkingDayMask.ToHashSet(assignmentWorkingDaysMask);

        return ResolveWorkingDays(businessHours);
    }

    /// <summary>
    /// Condenses a day's logs (possibly multiple punch pairs) into display values.
    /// </summary>
    public static DayPunchData BuildPunchData(
        IReadOnlyList<AttendanceLog> dayLogs,
        TimeSpan? breakDuration = null)
    {
        // No logs gives empty data with zero hours, which ResolveDay treats the same as having no
        // presence data.
        if (dayLogs.Count == 0)
            return new DayPunchData(null, null, null, false, 0, null, false);

        // Status and lateness come from one log: an open check-in first, then any log with a
        // check-in, then the first log, so an in-progress pair decides the day's status.
        var canonical = dayLogs.FirstOrDefault(l => l.CheckInTime.HasValue && !l.CheckOutTime.HasValue)
            ?? dayLogs.FirstOrDefault(l => l.CheckInTime.HasValue)
            ?? dayLogs[0];

        var checkIns = dayLogs.Where(l => l.CheckInTime.HasValue).Select(l => l.CheckInTime!.Value).ToList();
        var checkOuts = dayLogs.Where(l => l.CheckOutTime.HasValue).Select(l => l.CheckOutTime!.Value).ToList();

        // Display times span the whole day across gaps: pairs 09:00–12:00 and 13:00–17:00 show
        // 09:00 in and 17:00 out.
        var displayIn = checkIns.Count > 0 ? checkIns.Min() : (TimeSpan?)null;
        var displayOut = checkOuts.Count > 0 ? checkOuts.Max() : (TimeSpan?)null;

        // Only closed pairs whose checkout is later than their check-in add hours; an open pair
        // contributes nothing.
        var workedHours = dayLogs.Where(l => l.CheckInTime.HasValue && l.CheckOutTime.HasValue && l.CheckOutTime > l.CheckInTime)
            .Sum(l => (l.CheckOutTime!.Value - l.CheckInTime!.Value).TotalHours);

        double? spanHours = displayIn.HasValue && displayOut.HasValue && displayOut.Value > displayIn.Value
            ? (displayOut.Value - displayIn.Value).TotalHours
            : null;

        // The break is deducted once per day, and only if the first-in to last-out span can hold
        // it. With the pairs above, worked is 7h and span is 8h, so a 1h break leaves 6h; a 2h
        // span with a 3h break leaves worked hours unchanged.
        if (breakDuration is { TotalMinutes: > 0 } bd && spanHours.HasValue && spanHours.Value >= bd.TotalHours)
            workedHours = Math.Max(0, workedHours - bd.TotalHours);

        // One open pair marks the day as still checked in, even when other pairs are closed.
        var hasOpen = dayLogs.Any(l => l.CheckInTime.HasValue && !l.CheckOutTime.HasValue);
        // Lateness follows only the canonical log, through its status or a positive LateMinutes;
        // Build can later replace this flag.
        var late = canonical.Status == AttendanceStatus.Late || canonical.LateMinutes > 0;

        return new DayPunchData(
            canonical.Status,
            displayIn,
            displayOut,
            late,
            Math.Round(workedHours, 2),
            spanHours is null ? null : Math.Round(spanHours.Value, 2),
            hasOpen);
    }

    public static DayPunchData BuildPunchData(IReadOnlyList<AttendanceLog> dayLogs) =>
        BuildPunchData(dayLogs, null);

    /// <summary>
    /// Expands approved leave requests into per-day info. Half-day flags only when the start and end dates match.
    /// </summary>
    public static Dictionary<DateOnly, LeaveDayInfo> ExpandApprovedLeave(
        IEnumerable<LeaveRequest> approvedLeaves,
        DateOnly from,
        DateOnly to)
    {
        // Overlapping requests on a date merge: half-day survives only if every request covering
        // that date is a single-day half, and unpaid is set if any request is unpaid.
        var map = new Dictionary<DateOnly, LeaveDayInfo>();
        foreach (var lr in approvedLeaves)
        {
            // Each request is clipped to the queried range; a request wholly outside it gives a
            // start after its end and adds nothing.
            var start = lr.StartDate < from ? from : lr.StartDate;
            var end = lr.EndDate > to ? to : lr.EndDate;
            // A multi-day request flagged half-day counts every one of its dates as a full day.
            var isSingleDayHalf = lr.IsHalfDay && lr.StartDate == lr.EndDate;
            var isUnpaid = lr.Category == LeaveCategory.Unpaid;

            for (var d = start; d <= end; d = d.AddDays(1))
            {
                if (map.TryGetValue(d, out var existing))
                    map[d] = new LeaveDayInfo(existing.IsHalfDay && isSingleDayHalf, existing.IsUnpaid || isUnpaid);
                else
                    map[d] = new LeaveDayInfo(isSingleDayHalf, isUnpaid);
            }
        }

        return map;
    }

    /// <summary>
    /// Both bounds are inclusive, so the hire and termination dates themselves count as employed,
    /// and a missing date leaves that side open.
    /// </summary>
    public static bool IsWithinEmployment(DateOnly date, DateOnly? hireDate, DateOnly? terminationDate)
    {
        if (hireDate.HasValue && date < hireDate.Value) return false;
        if (terminationDate.HasValue && date > terminationDate.Value) return false;
        return true;
    }

    /// <summary>
    /// Main entry: one result per date in [<paramref name="from"/>, <paramref name="to"/>], inclusive, ascending.
    /// </summary>
    public static PeriodSummary Build(
        DateOnly from,
        DateOnly to,
        DateOnly localToday,
        TimeSpan localTimeOfDay,
        IReadOnlyDictionary<DateOnly, DayPunchData> punchesByDate,
        IReadOnlySet<DayOfWeek> defaultWorkingDays,
        IReadOnlySet<DateOnly> holidayDates,
        IReadOnlyDictionary<DateOnly, LeaveDayInfo> leaveByDate,
        IReadOnlyDictionary<DateOnly, ShiftScheduleBounds> shiftBoundsByDate,
        IReadOnlyDictionary<DateOnly, HashSet<DayOfWeek>>? workingDaysByDate,
        DateOnly? hireDate,
        DateOnly? terminationDate,
        bool recalculateLateFromShift = false)
    {
        // Equal dates are allowed and give a single-day result.
        if (from > to)
            throw new ArgumentException("Start date must be before or equal to end date.");

        var days = new List<DayResult>();
        for (var d = from; d <= to; d = d.AddDays(1))
        {
            // Missing entries leave punches and leave null, which ResolveDay reads as no presence
            // and no leave.
            punchesByDate.TryGetValue(d, out var punches);
            leaveByDate.TryGetValue(d, out var leave);
            shiftBoundsByDate.TryGetValue(d, out var bounds);
            // Dates without configured bounds get a fallback, so every day has bounds to test
            // shift end and overnight against.
            bounds ??= ShiftScheduleBounds.EndOfDayFallback();

            // An empty per-date set is ignored, so an assignment with no days falls back to the
            // default set instead of making every day non-working.
            var dayWorkingDays = defaultWorkingDays;
            if (workingDaysByDate is not null
                && workingDaysByDate.TryGetValue(d, out var assignmentDays)
                && assignmentDays.Count > 0)
            {
                dayWorkingDays = assignmentDays;
            }

            // When enabled, lateness is re-derived from the earliest check-in against this date's
            // bounds and replaces the log-based flag; days without a check-in keep theirs. The
            // with-expression builds a new record, leaving the caller's dictionary entry
            // unchanged.
            if (recalculateLateFromShift && punches?.DisplayCheckIn is { } dayCheckIn)
            {
                var lateByShift = bounds.IsCheckInLate(dayCheckIn);
                punches = punches with { IsLate = lateByShift };
            }

            days.Add(ResolveDay(d, localToday, localTimeOfDay, bounds, punches, dayWorkingDays, holidayDates, leave, hireDate, terminationDate));
        }

        // Only partition days contribute credits, so holiday work and future dates add nothing
        // even when they carry presence.
        var present = days.Where(d => d.CountsTowardScheduledPartition).Sum(d => d.PresentCredit);
        var leaveCredit = days.Where(d => d.CountsTowardScheduledPartition).Sum(d => d.LeaveCredit);
        var unpaidLeaveCredit = days.Where(d => d.CountsTowardScheduledPartition).Sum(d => d.UnpaidLeaveCredit);
        var absent = days.Where(d => d.CountsTowardScheduledPartition).Sum(d => d.AbsentCredit);
        var pending = days.Where(d => d.CountsTowardScheduledPartition).Sum(d => d.PendingCredit);
        // Late counts whole days of Present kind, so a late half-day or late holiday check-in
        // counts, while leave days are never late.
        var late = days.Count(d => d.IsLate && d.Kind == DayKind.Present);
        // Hours are summed over all days, including holiday work outside the partition, and
        // rounded once at the end.
        var hours = (decimal)days.Sum(d => d.WorkedHours ?? 0);

        return new PeriodSummary(
            present,
            absent,
            late,
            leaveCredit,
            pending,
            Math.Round(hours, 2),
            days,
            unpaidLeaveCredit);
    }

    /// <summary>
    /// Overload taking a shift end time per date; each end time becomes shift bounds starting at midnight.
    /// </summary>
    public static PeriodSummary Build(
        DateOnly from,
        DateOnly to,
        DateOnly localToday,
        TimeSpan localTimeOfDay,
        IReadOnlyDictionary<DateOnly, DayPunchData> punchesByDate,
        IReadOnlySet<DayOfWeek> workingDays,
        IReadOnlySet<DateOnly> holidayDates,
        IReadOnlyDictionary<DateOnly, LeaveDayInfo> leaveByDate,
        IReadOnlyDictionary<DateOnly, TimeSpan> shiftEndByDate,
        DateOnly? hireDate,
        DateOnly? terminationDate) =>
        Build(from, to, localToday, localTimeOfDay, punchesByDate, workingDays, holidayDates, leaveByDate,
            shiftEndByDate.ToDictionary(
                kv => kv.Key,
                kv => ShiftScheduleBounds.FromBusinessHours(new TimeSpan(0, 0, 0), kv.Value, 0)),
            null, hireDate, terminationDate);

    /// <summary>
    /// Checks run in a fixed order and return at the first match, so moving a block changes which
    /// classification wins for a date.
    /// </summary>
    private static DayResult ResolveDay(
        DateOnly date,
        DateOnly localToday,
        TimeSpan localTimeOfDay,
        ShiftScheduleBounds bounds,
        DayPunchData? punches,
        IReadOnlySet<DayOfWeek> workingDays,
        IReadOnlySet<DateOnly> holidayDates,
        LeaveDayInfo? leave,
        DateOnly? hireDate,
        DateOnly? terminationDate)
    {
        // A status alone, with no times, counts as presence data, so a log marked Absent or Leave
        // still reaches the later status checks.
        var hasPresenceData = punches is not null &&
                              (punches.DisplayCheckIn.HasValue || punches.DisplayCheckOut.HasValue || punches.PrimaryStatus is not null);

        // Zero hours are shown as 0 only when both display times exist; otherwise no hours are
        // shown.
        double? workedHours = punches is { WorkedHours: > 0 } ? punches.WorkedHours : null;
        if (workedHours is null && punches?.WorkedHours == 0 && punches.DisplayCheckIn.HasValue && punches.DisplayCheckOut.HasValue)
            workedHours = 0;

        var checkIn = punches?.DisplayCheckIn;
        var checkOut = punches?.DisplayCheckOut;
        var isLate = punches?.IsLate ?? false;
        var logStatus = punches?.PrimaryStatus;
        var shiftHours = punches?.ShiftSpanHours;

        // 1) Off-schedule / non-scheduled day always ranks over holiday.
        if (!workingDays.Contains(date.DayOfWeek))
        {
            // Punches on a non-working day are discarded and never counted, even on a holiday.
            return Base(date, DayKind.NonWorking, "Weekend", null, null, null, null, null, false, false, false, 0m, 0m, 0m, 0m);
        }

        // 2) Holiday.
        if (holidayDates.Contains(date))
        {
            // A holiday outside employment is reported as not employed rather than as a holiday.
            if (!IsWithinEmployment(date, hireDate, terminationDate))
                return Base(date, DayKind.NotEmployed, "Not Employed", null, null, null, null, null, false, false, false, 0m, 0m, 0m, 0m);

            // A missing status counts as Present here, so any check-in or status-less punch marks
            // holiday work; the day stays outside the partition, adding hours but no present
            // credit.
            if (hasPresenceData && punches is not null
                && (IsPresentStatus(punches.PrimaryStatus ?? AttendanceStatus.Present) || punches.DisplayCheckIn is not null))
            {
                return Base(date, DayKind.Present, "Present (Holiday)", logStatus, checkIn, checkOut, workedHours, shiftHours,
                    isLate, true, false, 0m, 0m, 0m, 0m);
            }

            return Base(date, DayKind.Holiday, "Holiday", AttendanceStatus.Holiday, null, null, null, null,
                false, false, false, 0m, 0m, 0m, 0m);
        }

        // 3) Employment window.
        if (!IsWithinEmployment(date, hireDate, terminationDate))
        {
            return Base(date, DayKind.NotEmployed, "Not Employed", null, null, null, null, null, false, false, false, 0m, 0m, 0m, 0m);
        }

        // 4) Future dates.
        if (date > localToday)
        {
            // Future days are pending but outside the partition, so only today can add pending
            // credit.
            return Base(date, DayKind.Pending, "—", null, null, null, null, null, false, false, false, 0m, 0m, 0m, 0m);
        }

        var shiftEnded = bounds.HasShiftEnded(date, localToday, localTimeOfDay);
        // A log status of Leave counts as leave even without an approved request; such a day has
        // no LeaveDayInfo and so resolves as a full paid leave.
        var explicitLeave = punches?.PrimaryStatus == AttendanceStatus.Leave;
        var absentByLeave = leave is not null || explicitLeave;
        var leaveHalf = leave?.IsHalfDay ?? false;
        var leaveUnpaid = leave?.IsUnpaid ?? false;
        var explicitAbsent = punches?.PrimaryStatus == AttendanceStatus.Absent;
        // Presence needs data whose status is not Leave, Absent or Holiday, plus an attendance
        // status (a missing one counts as Present), a check-in or an open pair.
        var hasCheckInNow = hasPresenceData
            && punches!.PrimaryStatus is not (AttendanceStatus.Leave or AttendanceStatus.Absent or AttendanceStatus.Holiday)
            && (IsPresentStatus(punches.PrimaryStatus ?? AttendanceStatus.Present)
                || punches.DisplayCheckIn.HasValue
                || punches.HasOpenCheckIn);

        // 5) Leave (approved request or leave status on the log).
        if (absentByLeave)
        {
            // Half-day leave splits the day between a working half (present, pending or absent)
            // and a paid or unpaid leave half. For example, a paid half day with no punches after
            // the shift ends gives 0.5 leave and 0.5 absent.
            if (leaveHalf)
            {
                if (hasCheckInNow)
                {
                    if (leaveUnpaid)
                    {
                        return Base(date, DayKind.Present, "Half Day Unpaid Leave", logStatus, checkIn, checkOut, workedHours, shiftHours,
                            isLate, false, true, 0.5m, 0m, 0m, 0m, 0.5m);
                    }

                    return Base(date, DayKind.Present, "Half Day", logStatus, checkIn, checkOut, workedHours, shiftHours,
                        isLate, false, true, 0.5m, 0.5m, 0m, 0m);
                }

                // Today, with the shift still running and no check-in, leaves the working half
                // pending instead of absent.
                if (!shiftEnded && date == localToday)
                {
                    if (leaveUnpaid)
                    {
                        return Base(date, DayKind.Pending, "Half Day Unpaid / Pending", logStatus, checkIn, checkOut, workedHours, shiftHours,
                            false, false, true, 0m, 0m, 0m, 0.5m, 0.5m);
                    }

                    return Base(date, DayKind.Pending, "Half Day / Pending", logStatus, checkIn, checkOut, workedHours, shiftHours,
                        false, false, true, 0m, 0.5m, 0m, 0.5m);
                }

                if (!leaveUnpaid)
                {
                    return Base(date, DayKind.Leave, "Half Day Leave", AttendanceStatus.Leave, checkIn, checkOut, workedHours, shiftHours,
                        false, false, true, 0m, 0.5m, 0.5m, 0m);
                }

                return Base(date, DayKind.Leave, "Half Day Unpaid Leave", AttendanceStatus.Leave, checkIn, checkOut, workedHours, shiftHours,
                    false, false, true, 0m, 0m, 0.5m, 0m, 0.5m);
            }

            // Full-day leave wins over any punches: times and hours are still shown, but no
            // present credit is given.
            if (!leaveUnpaid)
            {
                return Base(date, DayKind.Leave, "On Leave", AttendanceStatus.Leave, checkIn, checkOut, workedHours, shiftHours,
                    false, false, true, 0m, 1m, 0m, 0m);
            }

            return Base(date, DayKind.Leave, "Unpaid Leave", AttendanceStatus.Leave, checkIn, checkOut, workedHours, shiftHours,
                false, false, true, 0m, 0m, 0m, 0m, 1m);
        }

        // 6) Checked-in presence wins over pending/absent.
        if (hasCheckInNow)
        {
            // Late overrides every other label; otherwise the log status picks the label, and a
            // HalfDay status still earns a full present credit here.
            var presentLabel = !isLate
                ? punches!.PrimaryStatus switch
                {
                    AttendanceStatus.WorkFromHome => "Work From Home",
                    AttendanceStatus.EarlyLeave => "Early Departure",
                    AttendanceStatus.HalfDay => "Half Day",
                    _ => "On Time",
                }
                : "Late In";

            return Base(date, DayKind.Present, presentLabel, logStatus, checkIn, checkOut, workedHours, shiftHours,
                isLate, false, true, 1m, 0m, 0m, 0m);
        }

        // 7) Explicit absent (no leave this day).
        if (explicitAbsent)
        {
            // A log marked Absent always lands here, even with check-in times, because the
            // presence test rejects that status; its times are not shown.
            return Base(date, DayKind.Absent, "Absent", AttendanceStatus.Absent, null, null, null, null,
                false, false, true, 0m, 0m, 1m, 0m);
        }

        // 8) Pending (shift not yet over).
        var shiftInFlight = date <= localToday && localToday <= date.AddDays(bounds.IsOvernight ? 1 : 0);
        // The in-flight window is the date itself, plus the next day for an overnight shift, so
        // yesterday's overnight shift can still be pending today. Past that window, or once the
        // shift has ended, the day falls through to absent.
        if (!shiftEnded && shiftInFlight)
        {
            return Base(date, DayKind.Pending, "Pending", null, null, null, null, null,
                false, false, true, 0m, 0m, 0m, 1m);
        }

        // 9) Default: shift over with no presence and no leave.
        return Base(date, DayKind.Absent, "Absent", AttendanceStatus.Absent, null, null, null, null,
            false, false, true, 0m, 0m, 1m, 0m);
    }

    /// <summary>
    /// Positional helper for DayResult; the unpaid credit defaults to zero, so only unpaid-leave
    /// branches pass it.
    /// </summary>
    private static DayResult Base(
        DateOnly date,
        DayKind kind,
        string statusName,
        AttendanceStatus? logStatus,
        TimeSpan? checkIn,
        TimeSpan? checkOut,
        double? workedHours,
        double? shiftSpanHours,
        bool isLate,
        bool isHolidayWork,
        bool countsTowardScheduled,
        decimal present,
        decimal leave,
        decimal absent,
        decimal pending,
        decimal unpaidLeave = 0m) =>
        new(date, kind, statusName, logStatus, checkIn, checkOut, workedHours, shiftSpanHours,
            isLate, isHolidayWork, countsTowardScheduled, present, leave, absent, pending, unpaidLeave);
}
