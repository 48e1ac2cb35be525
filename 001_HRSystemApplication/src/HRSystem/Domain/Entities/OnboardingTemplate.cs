/*
 * A named onboarding checklist that owns its task definitions. IsActive and IsDeleted are separate
 * flags; a new template starts active and not deleted.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class OnboardingTemplate : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsDeleted { get; set; }
    public List<OnboardingTaskDefinition> TaskDefinitions { get; set; } = new List<OnboardingTaskDefinition>();
}
