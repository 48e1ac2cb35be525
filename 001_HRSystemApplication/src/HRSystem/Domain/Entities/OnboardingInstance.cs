/*
 * Tracks one employee's onboarding run built from a template, with its completion state and the
 * task items tied to it through InstanceId.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class OnboardingInstance : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public Guid TemplateId { get; set; }
    public OnboardingTemplate? Template { get; set; }
    public bool IsCompleted { get; set; }
    public DateTime? CompletedAt { get; set; }
    /// <summary>
    /// Nothing in this class sets IsCompleted from the state of these items.
    /// </summary>
    public List<OnboardingTaskItem> Tasks { get; set; } = new List<OnboardingTaskItem>();
}
