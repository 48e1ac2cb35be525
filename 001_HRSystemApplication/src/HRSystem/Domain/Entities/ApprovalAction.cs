/*
 * Records one actor's decision at one step of an approval request: the resulting status, an
 * optional comment and when it was made.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class ApprovalAction : BaseEntity
{
    public Guid ApprovalRequestId { get; set; }
    public int StepIndex { get; set; }
    public Guid ActorUserId { get; set; }
    public User? ActorUser { get; set; }
    public ApprovalStatus Action { get; set; }
    public string? Comment { get; set; }
    public DateTime ActionedAt { get; set; }
}
