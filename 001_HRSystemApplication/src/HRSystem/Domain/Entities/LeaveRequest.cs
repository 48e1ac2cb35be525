/*
 * Records one employee's request for leave of one category between two dates, with its review
 * status, its reviewer and review time, and an optional attachment.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class LeaveRequest : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public LeaveCategory Category { get; set; }
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
    /// <summary>
    /// This is a stored count; it is not computed here from StartDate and EndDate.
    /// </summary>
    public int BusinessDays { get; set; }
    public bool IsHalfDay { get; set; }
    public string Reason { get; set; } = string.Empty;
    public LeaveRequestStatus Status { get; set; }
    public Guid? ReviewedByUserId { get; set; }
    public User? ReviewedByUser { get; set; }
    public DateTime? ReviewedAt { get; set; }
    /// <summary>
    /// Holds a document id only, with no navigation property.
    /// </summary>
    public Guid? AttachmentDocumentId { get; set; }
}
