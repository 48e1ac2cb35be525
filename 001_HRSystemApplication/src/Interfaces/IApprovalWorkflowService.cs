/*
 * Service contract for approval workflow templates and the requests raised against them: template
 * create, read, update and delete, submitting an entity for approval under the requester's user
 * id, finding the request for a given entity, and recording an actor's action on a request.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.ApprovalWorkflow;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IApprovalWorkflowService
{
    Task<Result<List<ApprovalWorkflowTemplateDto>>> GetTemplatesAsync();
    Task<Result<ApprovalWorkflowTemplateDto>> GetTemplateAsync(Guid id);
    Task<Result<ApprovalWorkflowTemplateDto>> CreateTemplateAsync(CreateApprovalWorkflowTemplateDto dto);
    Task<Result<ApprovalWorkflowTemplateDto>> UpdateTemplateAsync(Guid id, UpdateApprovalWorkflowTemplateDto dto);
    Task<Result<bool>> DeleteTemplateAsync(Guid id);
    Task<Result<ApprovalRequestDto>> SubmitForApprovalAsync(SubmitForApprovalDto dto, Guid requesterUserId);
    Task<Result<ApprovalRequestDto>> GetRequestByEntityAsync(ApprovalEntityType entityType, Guid entityId);
    Task<Result<ApprovalRequestDto>> TakeActionAsync(Guid approvalRequestId, TakeApprovalActionDto dto, Guid actorUserId);
    /// <summary>
    /// Inbox and pending count both take a user id and a list of role ids, so a request can be
    /// matched either directly or through a role.
    /// </summary>
    Task<Result<PagedResult<ApprovalRequestDto>>> GetInboxAsync(Guid userId, List<Guid> roleIds, ApprovalInboxFilterDto filter);
    Task<Result<int>> GetPendingCountAsync(Guid userId, List<Guid> roleIds);
}
