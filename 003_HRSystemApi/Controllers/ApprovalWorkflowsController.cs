/*
 * Exposes approval workflows over HTTP. Each action forwards to IApprovalWorkflowService and hands
 * its result to FromResult from the base controller. Template endpoints are gated by per-action
 * ApprovalWorkflows permissions. Submitting, acting on a request and the inbox carry no permission
 * attribute of their own and pass the caller's id instead. The inbox and its count also need the
 * caller's role ids, which are looked up through IUserRepository on every call and given to the
 * service alongside the user id.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.ApprovalWorkflow;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Approval workflow templates (administration), and the requests routed through them: submitting,
/// the caller's inbox of steps they may act on, and acting on a step.
/// </summary>
[Route("api/approval-workflows")]
[Authorize]
[RequireModule("ApprovalWorkflows")]
public class ApprovalWorkflowsController : ApiControllerBase
{
    /// <summary>
    /// The workflow operations are delegated here; the controller only routes and supplies the
    /// caller's identity.
    /// </summary>
    private readonly IApprovalWorkflowService _workflows;
    /// <summary>
    /// Used only by CurrentRoleIdsAsync to load the caller's role assignments.
    /// </summary>
    private readonly IUserRepository _users;

    public ApprovalWorkflowsController(IApprovalWorkflowService workflows, IUserRepository users)
    {
        _workflows = workflows;
        _users = users;
    }

    [RequirePermission("ApprovalWorkflows", "View")]
    [HttpGet("templates")]
    public async Task<ActionResult<List<ApprovalWorkflowTemplateDto>>> GetTemplates() => FromResult(await _workflows.GetTemplatesAsync());

    [RequirePermission("ApprovalWorkflows", "View")]
    [HttpGet("templates/{id:guid}")]
    public async Task<ActionResult<ApprovalWorkflowTemplateDto>> GetTemplate(Guid id) => FromResult(await _workflows.GetTemplateAsync(id));

    [RequirePermission("ApprovalWorkflows", "Create")]
    [HttpPost("templates")]
    public async Task<ActionResult<ApprovalWorkflowTemplateDto>> CreateTemplate(CreateApprovalWorkflowTemplateDto dto) =>
        FromResult(await _workflows.CreateTemplateAsync(dto));

    [RequirePermission("ApprovalWorkflows", "Update")]
    [HttpPut("templates/{id:guid}")]
    public async Task<ActionResult<ApprovalWorkflowTemplateDto>> UpdateTemplate(Guid id, UpdateApprovalWorkflowTemplateDto dto) =>
        FromResult(await _workflows.UpdateTemplateAsync(id, dto));

    [RequirePermission("ApprovalWorkflows", "Delete")]
    [HttpDelete("templates/{id:guid}")]
    public async Task<ActionResult<bool>> DeleteTemplate(Guid id) => FromResult(await _workflows.DeleteTemplateAsync(id));

    /// <summary>
    /// No RequirePermission here beyond the class's [Authorize] and module check. CurrentUserId is
    /// passed as the submitter.
    /// </summary>
    [HttpPost("requests")]
    public async Task<ActionResult<ApprovalRequestDto>> Submit(SubmitForApprovalDto dto) =>
        FromResult(await _workflows.SubmitForApprovalAsync(dto, CurrentUserId));

    [RequirePermission("ApprovalWorkflows", "View")]
    [HttpGet("requests/by-entity/{entityType}/{entityId:guid}")]
    public async Task<ActionResult<ApprovalRequestDto>> GetByEntity(ApprovalEntityType entityType, Guid entityId) =>
        FromResult(await _workflows.GetRequestByEntityAsync(entityType, entityId));

    /// <summary>
    /// Acting on a step is likewise not gated by a permission attribute. The service receives the
    /// caller's id along with the request id and the action.
    /// </summary>
    [HttpPost("requests/{id:guid}/actions")]
    public async Task<ActionResult<ApprovalRequestDto>> TakeAction(Guid id, TakeApprovalActionDto dto) =>
        FromResult(await _workflows.TakeActionAsync(id, dto, CurrentUserId));

    /// <summary>
    /// Awaits CurrentRoleIdsAsync before the service call, so each inbox page costs one extra user
    /// lookup. The filter comes from the query string.
    /// </summary>
    [HttpGet("inbox")]
    public async Task<ActionResult<PagedResult<ApprovalRequestDto>>> Inbox([FromQuery] ApprovalInboxFilterDto filter) =>
        FromResult(await _workflows.GetInboxAsync(CurrentUserId, await CurrentRoleIdsAsync(), filter));

    [HttpGet("inbox/count")]
    public async Task<ActionResult<int>> PendingCount() =>
        FromResult(await _workflows.GetPendingCountAsync(CurrentUserId, await CurrentRoleIdsAsync()));

    /// <summary>
    /// Returns the RoleId of each of the user's UserRoles, so a user holding two roles yields a
    /// list of two ids. If the user is not found, the null-conditional and ?? give an empty list
    /// rather than failing, so the service then gets no role ids.
    /// </summary>
    private async Task<List<Guid>> CurrentRoleIdsAsync() =>
        (await _users.GetByIdAsync(CurrentUserId))?.UserRoles.Select(ur => ur.RoleId).ToList() ?? new List<Guid>();
}
