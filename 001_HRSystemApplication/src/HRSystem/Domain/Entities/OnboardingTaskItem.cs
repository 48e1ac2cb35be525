/*
 * A task within an onboarding instance. It has its own title, description and order fields beside
 * its DefinitionId, and records whether it is done, when, and by which user.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class OnboardingTaskItem : BaseEntity
{
    public Guid InstanceId { get; set; }
    public Guid DefinitionId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int SortOrder { get; set; }
    public bool IsCompleted { get; set; }
    public DateTime? CompletedAt { get; set; }
    public Guid? CompletedByUserId { get; set; }
}
