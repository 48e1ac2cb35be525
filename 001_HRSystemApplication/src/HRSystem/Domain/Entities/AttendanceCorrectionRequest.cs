/*
 * The check-in and check-out times an employee asks for on one date, optionally tied to an
 * existing log. Its status reuses the leave-request status type.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class AttendanceCorrectionRequest : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Guid? AttendanceLogId { get; set; }
    public DateOnly Date { get; set; }
    public TimeSpan? CheckInTime { get; set; }
    public TimeSpan? CheckOutTime { get; set; }
    public string? Reason { get; set; }
    public LeaveRequestStatus Status { get; set; }
}
