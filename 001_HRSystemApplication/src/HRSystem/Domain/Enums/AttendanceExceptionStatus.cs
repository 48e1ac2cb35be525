/*
 * States an attendance exception can be in, from pending to dismissed.
 */
namespace HRSystem.Domain.Enums;

public enum AttendanceExceptionStatus
{
    Pending = 0,
    Resolved = 1,
    Rejected = 2,
    Dismissed = 3,
}
