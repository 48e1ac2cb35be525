/*
 * One employee's attendance on one date: optional check-in and check-out times, status, source and
 * minute counters. The flags and TotalHours are worked out on each read, not stored. For example,
 * 08:30 to 17:15 gives 8.75 hours, and a check-out earlier than the check-in gives a negative
 * value.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class AttendanceLog : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public DateOnly Date { get; set; }
    public TimeSpan? CheckInTime { get; set; }
    public TimeSpan? CheckOutTime { get; set; }
    public AttendanceStatus Status { get; set; }
    public AttendanceLogSource Source { get; set; }
    public int LateMinutes { get; set; }
    public int EarlyDepartureMinutes { get; set; }
    public int OvertimeMinutes { get; set; }
    public string? Notes { get; set; }

    /// <summary>
    /// Each flag is true only when its counter is above zero, so the flags can never disagree with
    /// the stored minutes.
    /// </summary>
    public bool IsLate => LateMinutes > 0;
    public bool IsEarlyDeparture => EarlyDepartureMinutes > 0;
    public bool HasOvertime => OvertimeMinutes > 0;

    /// <summary>Hours between check-in and check-out; null until both are set.</summary>
    public double? TotalHours => CheckInTime.HasValue && CheckOutTime.HasValue
        ? Math.Round((CheckOutTime.Value - CheckInTime.Value).TotalHours, 2)
        : null;
}
