/*
 * One employee's review inside a review cycle. It has an optional reviewer, a status, an optional
 * score, the self-assessment and manager feedback, and its submission and approval details.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class PerformanceReview : BaseEntity
{
    /// <summary>
    /// The foreign key is named PerformanceReviewCycleId, while its navigation property is Cycle.
    /// </summary>
    public Guid PerformanceReviewCycleId { get; set; }
    public PerformanceReviewCycle? Cycle { get; set; }
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public Guid? ReviewerEmployeeId { get; set; }
    public Employee? ReviewerEmployee { get; set; }
    public PerformanceReviewStatus Status { get; set; }
    public decimal? Score { get; set; }
    public string? EmployeeSelfAssessment { get; set; }
    public string? ManagerFeedback { get; set; }
    public DateTime? SubmittedAt { get; set; }
    public DateTime? ApprovedAt { get; set; }
    /// <summary>
    /// The approver is kept as a user id, whereas the reviewer is an employee id.
    /// </summary>
    public Guid? ApprovedByUserId { get; set; }
}
