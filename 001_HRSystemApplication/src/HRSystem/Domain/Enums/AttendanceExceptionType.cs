namespace HRSystem.Domain.Enums;

/// <summary>
/// The client names some values differently; each second name is the same value.
/// </summary>
public enum AttendanceExceptionType
{
    MissingOutPunch = 0,
    MissingCheckOut = MissingOutPunch,
    MissingCheckout = MissingOutPunch,
    MissingInPunch = 1,
    MissingCheckIn = MissingInPunch,
    OverlappingLogs = 2,
    MultiLogMismatch = OverlappingLogs,
    DuplicateEntry = 3,
    DuplicateLogs = DuplicateEntry,
}
