using HRSystem.Domain.Entities;

namespace HRSystem.Application.Services;

/// <summary>
/// Normalizes a work shift into the schedule bounds used to evaluate
/// shift end, check-in lateness and early-departure/overtime minutes.
/// </summary>
public sealed record ShiftScheduleBounds(
    TimeSpan StartTime,
    TimeSpan EndTime,
    bool IsOvernight,
    int GracePeriodMinutes,
    TimeSpan BreakDuration,
    decimal? OvertimeThresholdHours,
    int WorkingDaysMask)
{
    /// <summary>
    /// Builds bounds from a shift row. A shift whose end time is on or
    /// before its start time is treated as overnight.
    /// </summary>
    public static ShiftScheduleBounds FromWorkShift(WorkShift shift, int workingDaysMask = 0)
    {
        // Equal start and end also count as overnight, so 08:00–08:00 is read as running into the
        // next day, not as a zero-length shift.
        return new ShiftScheduleBounds(
            StartTime: shift.StartTime,
            EndTime: shift.EndTime,
            IsOvernight: shift.EndTime <= shift.StartTime,
            GracePeriodMinutes: shift.GracePeriodMinutes,
            BreakDuration: shift.BreakDuration,
            OvertimeThresholdHours: shift.OvertimeThresholdHours,
            WorkingDaysMask: workingDaysMask);
    }

    /// <summary>
    /// Builds bounds from business hours, with no grace period, no break
    /// and no <see cref="OvertimeThresholdHours"/> threshold.
    /// </summary>
    public static ShiftScheduleBounds FromBusinessHours(TimeSpan start, TimeSpan end, int workingDaysMask = 0)
    {
        return new ShiftScheduleBounds(
            StartTime: start,
            EndTime: end,
            IsOvernight: end <= start,
            GracePeriodMinutes: 0,
            BreakDuration: TimeSpan.Zero,
            OvertimeThresholdHours: null,
            WorkingDaysMask: workingDaysMask);
    }

    /// <summary>
    /// The last-resort bounds spanning the whole day, from midnight to
    /// 23:59:59.
    /// </summary>
    public static ShiftScheduleBounds EndOfDayFallback()
    {
        return new ShiftScheduleBounds(
            StartTime: new TimeSpan(0, 0, 0),
            EndTime: new TimeSpan(23, 59, 59),
            IsOvernight: false,
            GracePeriodMinutes: 0,
            BreakDuration: TimeSpan.Zero,
            OvertimeThresholdHours: null,
            WorkingDaysMask: 0);
    }

    /// <summary>The shift start time including its grace period.</summary>
    public TimeSpan EffectiveStart => StartTime.Add(TimeSpan.FromMinutes(GracePeriodMinutes));

    /// <summary>
    /// Returns true when <paramref name="shiftStartDate"/> (the calendar
    /// date the shift started) has fully ended as of
    /// <paramref name="localToday"/> /<paramref name="localTimeOfDay"/>.
    /// For an overnight shift the "day" in which the shift end time falls
    /// is the following calendar date.
    /// </summary>
    public bool HasShiftEnded(DateOnly shiftStartDate, DateOnly localToday, TimeSpan localTimeOfDay)
    {
        if (!IsOvernight)
        {
            return shiftStartDate < localToday
                || (shiftStartDate == localToday && localTimeOfDay >= EndTime);
        }

        // A 22:00–06:00 shift started on 5 May ends on 6 May: any earlier date is false, any later
        // date true, and on 6 May it ends at 06:00.
        var endDate = shiftStartDate.AddDays(1);
        if (localToday > endDate) return true;
        if (localToday < endDate) return false;
        return localTimeOfDay >= EndTime;
    }

    /// <summary>
    /// Returns true when <paramref name="checkInTime"/> is later than this
    /// shift's grace-adjusted start time.
    /// </summary>
    public bool IsCheckInLate(TimeSpan checkInTime) => checkInTime > EffectiveStart;

    /// <summary>
    /// Late minutes relative to this shift's grace-adjusted start time.
    /// Zero when the check-in is on or before the start time.
    /// </summary>
    public int LateMinutes(TimeSpan checkInTime)
    {
        if (checkInTime <= EffectiveStart) return 0;
        // Partial minutes are dropped: effective start 09:05 and check-in 09:10:50 give 5.
        return (int)(checkInTime - EffectiveStart).TotalMinutes;
    }

    /// <summary>
    /// Early-departure minutes relative to this shift's end time. Zero
    /// when <paramref name="checkOutTime"/> is null (still open) or at or
    /// after this shift's end time.
    /// </summary>
    public int EarlyDepartureMinutes(TimeSpan? checkOutTime)
    {
        if (checkOutTime == null) return 0;

        if (!IsOvernight)
        {
            return checkOutTime.Value < EndTime
                ? (int)(EndTime - checkOutTime.Value).TotalMinutes
                : 0;
        }

        // Overnight shift ending the next morning.
        if (checkOutTime.Value >= StartTime) return 0;
        // Only morning check-outs reach here, since evening ones at or after StartTime returned 0
        // above. For 22:00–06:00, leaving at 05:30 gives 30.
        return checkOutTime.Value < EndTime
            ? (int)(EndTime - checkOutTime.Value).TotalMinutes
            : 0;
    }

    /// <summary>
    /// Shift-derived overtime minutes: the portion of the check-out that
    /// extends past this shift's end time. For non-overnight shifts this is
    /// any check-out after <see cref="EndTime"/>. For overnight shifts,
    /// check-outs are considered overtime only when they occur after
    /// <see cref="EndTime"/> and before <see cref="StartTime"/>; check-outs
    /// on or before <see cref="EndTime"/> are never overtime.
    ///
    /// When <see cref="OvertimeThresholdHours"/> is configured, the result
    /// is capped at the whole minutes worked beyond that threshold, so no
    /// overtime is produced on days that never reached it.
    /// </summary>
    public int OvertimeMinutes(TimeSpan? checkInTime, TimeSpan? checkOutTime, double workedHours)
    {
        if (checkOutTime == null) return 0;

        int rawMinutes;
        if (!IsOvernight)
        {
            rawMinutes = checkOutTime.Value > EndTime
                ? (int)(checkOutTime.Value - EndTime).TotalMinutes
                : 0;
        }
        else if (checkOutTime.Value <= EndTime)
        {
            // Both branches give zero or less here, because checkOut minus EndTime is never
            // positive, so the guard below returns 0.
            rawMinutes = checkInTime.HasValue && checkInTime.Value >= StartTime
                ? 0
                : (int)(checkOutTime.Value - EndTime).TotalMinutes;
        }
        else if (checkOutTime.Value < StartTime)
        {
            // A check-out after the morning end but before the next start is overtime. For
            // 22:00–06:00, leaving at 07:15 gives 75.
            rawMinutes = (int)(checkOutTime.Value - EndTime).TotalMinutes;
        }
        else
        {
            rawMinutes = 0;
        }

        if (rawMinutes <= 0) return 0;
        if (OvertimeThresholdHours == null) return rawMinutes;

        // With a threshold of 8.5 h (510) and 9.25 h worked (555), the allowance is 45, so raw 75
        // is capped to 45. Fractional minutes are truncated on both sides.
        var thresholdMinutes = (int)(OvertimeThresholdHours.Value * 60m);
        var workedMinutes = (int)(workedHours * 60);
        // If fewer hours were worked than the threshold, the allowance is 0 and no overtime is
        // returned.
        var allowed = Math.Max(0, workedMinutes - thresholdMinutes);

        return Math.Min(rawMinutes, allowed);
    }
}
