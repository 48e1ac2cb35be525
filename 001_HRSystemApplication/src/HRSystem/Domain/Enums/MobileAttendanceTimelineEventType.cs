namespace HRSystem.Domain.Enums;

public enum MobileAttendanceTimelineEventType
{
    CheckIn = 0,
    CheckOut = 1,
}
