/*
 * Decision state of a leave request: pending, approved or rejected.
 */
namespace HRSystem.Domain.Enums;

public enum LeaveRequestStatus
{
    Pending = 0,
    Approved = 1,
    Rejected = 2,
}
