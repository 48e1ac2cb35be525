/*
 * One step of an onboarding template, ordered by SortOrder and optionally tied to a role by a
 * string id.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class OnboardingTaskDefinition : BaseEntity
{
    public Guid TemplateId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? AssignedRoleId { get; set; }
    public bool IsRequired { get; set; }
    public int SortOrder { get; set; }
}
