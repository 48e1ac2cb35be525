namespace HRSystem.Domain.Enums;

/// <summary>
/// Values 1 and 4 are unassigned, so casting either yields a status with no name.
/// </summary>
public enum AttendanceStatus
{
    ON_TIME     = 0,
    LATE        = 2,
    EARLY_LEAVE = 3,
    ABSENT      = 5,
    INCOMPLETE  = 6,
    WEEKEND     = 7,
    HOLIDAY     = 8,
}
