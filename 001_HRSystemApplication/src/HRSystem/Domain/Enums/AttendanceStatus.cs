namespace HRSystem.Domain.Enums;

/// <summary>
/// The services and the client use the PascalCase names; each upper-case name is the same value.
/// The first name declared for a value is the one ToString gives.
/// </summary>
public enum AttendanceStatus
{
    Present      = 0,
    Leave        = 1,
    OnLeave      = Leave,
    Late         = 2,
    EarlyLeave   = 3,
    HalfDay      = 4,
    Absent       = 5,
    Holiday      = 8,
    WorkFromHome = 9,
    ON_TIME     = 0,
    LATE        = 2,
    EARLY_LEAVE = 3,
    ABSENT      = 5,
    INCOMPLETE  = 6,
    WEEKEND     = 7,
    HOLIDAY     = 8,
}
