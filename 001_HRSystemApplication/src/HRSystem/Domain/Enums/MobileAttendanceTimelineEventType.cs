namespace HRSystem.Domain.Enums;

/// <summary>
/// One entry of a day's timeline: the employee's punches, and the shift's scheduled start and end.
/// </summary>
public enum MobileAttendanceTimelineEventType
{
    CheckIn = 0,
    CheckOut = 1,
    ShiftStart = 2,
    ShiftEnd = 3,
}
