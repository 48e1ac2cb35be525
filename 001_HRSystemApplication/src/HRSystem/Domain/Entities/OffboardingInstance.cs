/*
 * Tracks one employee's offboarding run built from a template. It holds the termination details,
 * the completion state and the task items that belong to the run, each pointing back to a template
 * definition.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class OffboardingInstance : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public Guid TemplateId { get; set; }
    public OffboardingTemplate? Template { get; set; }
    public DateTime? TerminationDate { get; set; }
    public string? TerminationReason { get; set; }
    /// <summary>
    /// IsCompleted and CompletedAt are independent fields here; nothing in this class links them to
    /// each other or to the state of Tasks.
    /// </summary>
    public bool IsCompleted { get; set; }
    public DateTime? CompletedAt { get; set; }
    public List<OffboardingTaskItem> Tasks { get; set; } = new List<OffboardingTaskItem>();
}
