/*
 * Computes late, early-departure and overtime minutes for one day's punches and writes them onto
 * the logs. Lateness goes on the earliest check-in, and early departure and overtime go on the
 * latest check-out.
 */
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Services;

public static class AttendancePunchCalculator
{
    /// <summary>Apply late / overtime on the first and last punches of the day.</summary>
    public static void ApplyDayLateAndOvertime(IReadOnlyList<AttendanceLog> dayLogs, ShiftScheduleBounds bounds)
    {
        if (dayLogs.Count == 0)
        {
            return;
        }

        // Every log is reset first, so punches between the first and last keep no figures from an
        // earlier run.
        foreach (var l in dayLogs)
        {
            l.LateMinutes = 0;
            l.OvertimeMinutes = 0;
            l.EarlyDepartureMinutes = 0;
        }

        var breakDuration = bounds.BreakDuration;
        // A break of zero or fewer minutes is passed as null rather than as a zero span.
        TimeSpan? breakSub = breakDuration.TotalMinutes > 0 ? breakDuration : null;
        var punch = AttendancePeriodCalculator.BuildPunchData(dayLogs, breakSub);

        var first = dayLogs.Where(l => l.CheckInTime.HasValue).MinBy(l => l.CheckInTime!.Value);
        if (first?.CheckInTime is { } fin && bounds.IsCheckInLate(fin))
        {
            first.LateMinutes = bounds.LateMinutes(fin);
            // Only a Present status is changed to Late; any other status stays as it is.
            if (first.Status == AttendanceStatus.Present)
            {
                first.Status = AttendanceStatus.Late;
            }
        }

        var last = dayLogs.Where(l => l.CheckOutTime.HasValue).MaxBy(l => l.CheckOutTime!.Value);
        if (last?.CheckOutTime is { } lout)
        {
            last.EarlyDepartureMinutes = bounds.EarlyDepartureMinutes(lout);
            // Overtime uses the check-in and worked hours built from all of the day's logs, not
            // from this log alone.
            last.OvertimeMinutes = bounds.OvertimeMinutes(punch.DisplayCheckIn, lout, punch.WorkedHours);
        }
    }

    public static void ApplyLateAndOvertime(AttendanceLog log, ShiftScheduleBounds bounds) =>
        ApplyDayLateAndOvertime([log], bounds);
}
