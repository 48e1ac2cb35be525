/*
 * A dated review cycle, optionally limited to one department. It has a ReviewerAssignment setting
 * and a status, and owns the reviews held within it.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class PerformanceReviewCycle : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
    /// <summary>
    /// A null DepartmentId leaves the cycle with no department scope.
    /// </summary>
    public Guid? DepartmentId { get; set; }
    public Department? Department { get; set; }
    public ReviewerAssignment ReviewerAssignment { get; set; }
    public ReviewCycleStatus Status { get; set; }
    public ICollection<PerformanceReview> Reviews { get; set; } = new List<PerformanceReview>();
}
