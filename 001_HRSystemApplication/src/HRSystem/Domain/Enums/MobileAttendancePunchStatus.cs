namespace HRSystem.Domain.Enums;

public enum MobileAttendancePunchStatus
{
    NotCheckedIn = 0,
    CheckedIn = 1,
    CheckedOut = 2,
}
