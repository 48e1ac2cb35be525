/*
 * Kinds of record an approval can concern, each pinned to an explicit number.
 */
namespace HRSystem.Domain.Enums;

public enum ApprovalEntityType
{
    LeaveRequest = 0,
    PermissionRequest = 1,
    AttendanceCorrectionRequest = 2,
    Timesheet = 3,
    PayrollRun = 4,
}
