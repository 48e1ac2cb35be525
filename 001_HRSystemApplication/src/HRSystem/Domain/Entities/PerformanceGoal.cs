/*
 * A goal set for an employee, optionally by another employee, with a category, priority, status,
 * due date and an integer progress value.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class PerformanceGoal : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    /// <summary>
    /// The assigner is optional; like the owner, it pairs an id with a navigation property.
    /// </summary>
    public Guid? AssignedByEmployeeId { get; set; }
    public Employee? AssignedByEmployee { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public GoalCategory Category { get; set; }
    public GoalPriority Priority { get; set; }
    public GoalStatus Status { get; set; }
    public DateOnly DueDate { get; set; }
    /// <summary>
    /// Progress is a plain int with no bounds check here.
    /// </summary>
    public int Progress { get; set; }
}
