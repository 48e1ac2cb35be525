/*
 * One named step of a workflow template, with an order number, an optional required role and a
 * self-approval flag.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class ApprovalStep : BaseEntity
{
    public Guid ApprovalWorkflowTemplateId { get; set; }
    public int StepOrder { get; set; }
    public string Name { get; set; } = string.Empty;
    public Guid? RequiredRoleId { get; set; }
    public bool AllowSelfApproval { get; set; }
}
