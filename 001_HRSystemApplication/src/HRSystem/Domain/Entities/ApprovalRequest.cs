/*
 * One entity, named by type and id, submitted by a requester against a workflow template, with a
 * step index, status, notes and times.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class ApprovalRequest : BaseEntity
{
    public Guid WorkflowTemplateId { get; set; }
    public ApprovalWorkflowTemplate? WorkflowTemplate { get; set; }
    public ApprovalEntityType EntityType { get; set; }
    public Guid EntityId { get; set; }
    public Guid RequesterId { get; set; }
    public User? Requester { get; set; }
    public int CurrentStepIndex { get; set; }
    public ApprovalStatus Status { get; set; }
    public string? Notes { get; set; }
    public DateTime SubmittedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    /// <summary>
    /// Actions starts as an empty list, so a new request can take actions without a null check.
    /// </summary>
    public List<ApprovalAction> Actions { get; set; } = new List<ApprovalAction>();
}
