/*
 * A named set of approval steps. The applicable entity types are held in one string, and a new
 * template is active and not deleted.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class ApprovalWorkflowTemplate : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string ApplicableEntityTypes { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public bool IsDeleted { get; set; }
    public List<ApprovalStep> Steps { get; set; } = new List<ApprovalStep>();
}
