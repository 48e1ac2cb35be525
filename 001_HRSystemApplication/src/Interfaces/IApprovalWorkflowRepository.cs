/*
 * Generic repository for workflow templates, plus a query for the active templates of one entity
 * type.
 */
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IApprovalWorkflowRepository : IRepository<ApprovalWorkflowTemplate>
{
    Task<List<ApprovalWorkflowTemplate>> GetActiveTemplatesAsync(ApprovalEntityType entityType);
}
