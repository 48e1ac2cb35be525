/*
 * Marks an attendance problem for one employee on one date, with its type and status. Next to the
 * ids of up to two attendance logs it stores their check-in, check-out and source, so these can be
 * read without loading the logs. The resolution time and user are optional.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class AttendanceException : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public DateOnly Date { get; set; }
    public AttendanceExceptionType ExceptionType { get; set; }
    public AttendanceExceptionStatus Status { get; set; }
    public Guid? AttendanceLogId { get; set; }
    public TimeSpan? LogCheckInTime { get; set; }
    public TimeSpan? LogCheckOutTime { get; set; }
    public string? LogSource { get; set; }
    /// <summary>
    /// The second log's id, times and source are kept apart from the first, for exceptions that
    /// involve two logs.
    /// </summary>
    public Guid? SecondAttendanceLogId { get; set; }
    public TimeSpan? SecondLogCheckInTime { get; set; }
    public TimeSpan? SecondLogCheckOutTime { get; set; }
    public string? SecondLogSource { get; set; }
    public string? Notes { get; set; }
    public DateTime? ResolvedAt { get; set; }
    public Guid? ResolvedByUserId { get; set; }
}
