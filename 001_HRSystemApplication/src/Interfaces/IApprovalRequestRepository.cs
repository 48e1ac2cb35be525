/*
 * Storage contract for approval requests and the actions recorded on them, looked up by id, by the
 * entity under approval, or as a user's pending queue.
 */
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IApprovalRequestRepository
{
    Task<ApprovalRequest> GetByIdAsync(Guid id);
    Task<ApprovalRequest> GetByEntityAsync(ApprovalEntityType entityType, Guid entityId);
    /// <summary>
    /// Pending requests are matched on the user's id together with their role ids;
    /// CountPendingForUserAsync takes the same inputs without paging, so the two can back one paged
    /// inbox.
    /// </summary>
    Task<List<ApprovalRequest>> GetPendingForUserAsync(Guid userId, List<Guid> roleIds, int page, int pageSize);
    Task<int> CountPendingForUserAsync(Guid userId, List<Guid> roleIds);
    Task<ApprovalRequest> AddAsync(ApprovalRequest request);
    Task UpdateAsync(ApprovalRequest request);
    Task<ApprovalAction> AddActionAsync(ApprovalAction action);
    Task<bool> HasPendingRequestsForTemplateAsync(Guid workflowTemplateId);
}
