/*
 * Approval states (pending, approved, rejected or escalated), each with a fixed number.
 */
namespace HRSystem.Domain.Enums;

public enum ApprovalStatus
{
    Pending = 0,
    Approved = 1,
    Rejected = 2,
    Escalated = 3,
}
