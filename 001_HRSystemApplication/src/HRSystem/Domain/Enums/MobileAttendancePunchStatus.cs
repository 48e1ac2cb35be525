namespace HRSystem.Domain.Enums;

/// <summary>
/// Today's punch state on the mobile card: no check-in yet, an open check-in, or checked out.
/// </summary>
public enum MobileAttendancePunchStatus
{
    NotCheckedIn = 0,
    CheckedIn = 1,
    CheckedOut = 2,
}
