/*
 * Manages approval workflow templates and the approval requests that move an entity through a
 * template's steps. Each step can require a role and can forbid the requester from acting on their
 * own request. Template methods check input, load or store through the workflow repository, and
 * map entities to DTOs. Request methods create a pending request, record each actor's action, and
 * then advance or close the request using a step index. Every public method catches exceptions,
 * logs them and returns a failed Result, and on success it commits through the shared unit of
 * work. The step index always points into the template's steps sorted by StepOrder, so
 * TakeActionAsync and MapRequest must sort the same way.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.ApprovalWorkflow;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class ApprovalWorkflowService : IApprovalWorkflowService
{
    /// <summary>
    /// The repositories and the unit of work are injected and shared by all methods;
    /// SaveChangesAsync on the unit of work is the commit point after the repository calls.
    /// </summary>
    private readonly IApprovalWorkflowRepository _workflowRepository;
    private readonly IApprovalRequestRepository _requestRepository;
    private readonly IUserRepository _userRepository;
    private readonly ILogger<ApprovalWorkflowService> _logger;
    private readonly IUnitOfWork _unitOfWork;

    public ApprovalWorkflowService(
        IApprovalWorkflowRepository workflowRepository,
        IApprovalRequestRepository requestRepository,
        IUserRepository userRepository,
        ILogger<ApprovalWorkflowService> logger,
        IUnitOfWork unitOfWork)
    {
        _workflowRepository = workflowRepository;
        _requestRepository = requestRepository;
        _userRepository = userRepository;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    public async Task<Result<List<ApprovalWorkflowTemplateDto>>> GetTemplatesAsync()
    {
        try
        {
            var templates = await _workflowRepository.GetAllAsync();
            await _unitOfWork.SaveChangesAsync();
            // Soft-deleted templates are loaded and then dropped in memory, so they never reach
            // callers even though the repository returns them.
            var result = templates
                .Where(t => !t.IsDeleted)
                .Select(MapTemplate)
                .ToList();
            return Result<List<ApprovalWorkflowTemplateDto>>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting approval workflow templates");
            return Result<List<ApprovalWorkflowTemplateDto>>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<ApprovalWorkflowTemplateDto>> GetTemplateAsync(Guid id)
    {
        try
        {
            var template = await _workflowRepository.GetByIdAsync(id);
            // A soft-deleted template gets the same "not found" failure as a missing one, here and
            // in the update, delete and submit paths.
            if (template == null || template.IsDeleted)
                return Result<ApprovalWorkflowTemplateDto>.Failure("Template not found");
            await _unitOfWork.SaveChangesAsync();
            return Result<ApprovalWorkflowTemplateDto>.Success(MapTemplate(template));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting approval workflow template {Id}", id);
            return Result<ApprovalWorkflowTemplateDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<ApprovalWorkflowTemplateDto>> CreateTemplateAsync(CreateApprovalWorkflowTemplateDto dto)
    {
        // These checks run before the try block, so their failures are returned without being
        // logged.
        if (string.IsNullOrWhiteSpace(dto.Name))
            return Result<ApprovalWorkflowTemplateDto>.Failure("Name is required");
        if (dto.Steps.Count == 0)
            return Result<ApprovalWorkflowTemplateDto>.Failure("At least one step is required");

        try
        {
            var template = new ApprovalWorkflowTemplate
            {
                Name = dto.Name,
                Description = dto.Description,
                ApplicableEntityTypes = string.Join(",", dto.ApplicableEntityTypes),
                Steps = dto.Steps.Select(s => new ApprovalStep
                {
                    StepOrder = s.StepOrder,
                    Name = s.Name,
                    RequiredRoleId = s.RequiredRoleId,
                    AllowSelfApproval = s.AllowSelfApproval
                }).ToList()
            };
            await _workflowRepository.AddAsync(template);
            await _unitOfWork.SaveChangesAsync();
            return Result<ApprovalWorkflowTemplateDto>.Success(MapTemplate(template));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating approval workflow template");
            return Result<ApprovalWorkflowTemplateDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<ApprovalWorkflowTemplateDto>> UpdateTemplateAsync(Guid id, UpdateApprovalWorkflowTemplateDto dto)
    {
        if (id == Guid.Empty)
            return Result<ApprovalWorkflowTemplateDto>.Failure("Template ID cannot be empty");
        if (string.IsNullOrWhiteSpace(dto.Name))
            return Result<ApprovalWorkflowTemplateDto>.Failure("Name is required");
        if (dto.Steps.Count == 0)
            return Result<ApprovalWorkflowTemplateDto>.Failure("At least one step is required");

        try
        {
            var template = await _workflowRepository.GetByIdAsync(id);
            if (template == null || template.IsDeleted)
                return Result<ApprovalWorkflowTemplateDto>.Failure("Template not found");

            template.Name = dto.Name;
            template.Description = dto.Description;
            template.ApplicableEntityTypes = string.Join(",", dto.ApplicableEntityTypes);
            // IsActive is set only on update; creation leaves it at the entity's default.
            template.IsActive = dto.IsActive;

            // The whole step list is replaced with new step objects. A pending request's
            // CurrentStepIndex then points to the same sorted position in the new list, whatever
            // step now sits there.
            template.Steps.Clear();
            foreach (var stepDto in dto.Steps)
            {
                template.Steps.Add(new ApprovalStep
                {
                    StepOrder = stepDto.StepOrder,
                    Name = stepDto.Name,
                    RequiredRoleId = stepDto.RequiredRoleId,
                    AllowSelfApproval = stepDto.AllowSelfApproval
                });
            }

            await _workflowRepository.UpdateAsync(template);
            await _unitOfWork.SaveChangesAsync();
            return Result<ApprovalWorkflowTemplateDto>.Success(MapTemplate(template));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating approval workflow template {Id}", id);
            return Result<ApprovalWorkflowTemplateDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<bool>> DeleteTemplateAsync(Guid id)
    {
        if (id == Guid.Empty)
            return Result<bool>.Failure("Template ID cannot be empty");

        try
        {
            var template = await _workflowRepository.GetByIdAsync(id);
            if (template == null || template.IsDeleted)
                return Result<bool>.Failure("Template not found");

            // Deletion is refused while any pending request uses the template, so those requests
            // never lose their steps.
            if (await _requestRepository.HasPendingRequestsForTemplateAsync(id))
                return Result<bool>.Failure("Cannot delete template with pending approval requests");

            await _workflowRepository.DeleteAsync(id);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting approval workflow template {Id}", id);
            return Result<bool>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<ApprovalRequestDto>> SubmitForApprovalAsync(SubmitForApprovalDto dto, Guid requesterUserId)
    {
        if (dto.WorkflowTemplateId == Guid.Empty)
            return Result<ApprovalRequestDto>.Failure("Workflow template ID cannot be empty");
        if (dto.EntityId == Guid.Empty)
            return Result<ApprovalRequestDto>.Failure("Entity ID cannot be empty");

        try
        {
            var template = await _workflowRepository.GetByIdAsync(dto.WorkflowTemplateId);
            // Inactive templates reject new submissions only; TakeActionAsync does not check
            // IsActive, so requests already open keep advancing.
            if (template == null || template.IsDeleted || !template.IsActive)
                return Result<ApprovalRequestDto>.Failure("Workflow template not found or inactive");

            var existing = await _requestRepository.GetByEntityAsync(dto.EntityType, dto.EntityId);
            // Only a pending request blocks a new submission; an entity whose last request was
            // approved or rejected can be submitted again.
            if (existing != null && existing.Status == ApprovalStatus.Pending)
                return Result<ApprovalRequestDto>.Failure("An active approval request already exists for this entity");

            var request = new ApprovalRequest
            {
                WorkflowTemplateId = dto.WorkflowTemplateId,
                EntityType = dto.EntityType,
                EntityId = dto.EntityId,
                RequesterId = requesterUserId,
                Status = ApprovalStatus.Pending,
                CurrentStepIndex = 0,
                SubmittedAt = DateTime.UtcNow
            };
            await _requestRepository.AddAsync(request);

            // Reload to get navigation properties
            var reloaded = await _requestRepository.GetByIdAsync(request.Id);
            // The commit happens after the reload, and the returned DTO is built from the reloaded
            // entity rather than from the one constructed above.
            await _unitOfWork.SaveChangesAsync();
            return Result<ApprovalRequestDto>.Success(MapRequest(reloaded!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error submitting for approval");
            return Result<ApprovalRequestDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<ApprovalRequestDto>> GetRequestByEntityAsync(ApprovalEntityType entityType, Guid entityId)
    {
        try
        {
            var request = await _requestRepository.GetByEntityAsync(entityType, entityId);
            if (request == null)
                return Result<ApprovalRequestDto>.Failure("No approval request found for this entity");
            await _unitOfWork.SaveChangesAsync();
            return Result<ApprovalRequestDto>.Success(MapRequest(request));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting approval request by entity");
            return Result<ApprovalRequestDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<ApprovalRequestDto>> TakeActionAsync(Guid approvalRequestId, TakeApprovalActionDto dto, Guid actorUserId)
    {
        if (approvalRequestId == Guid.Empty)
            return Result<ApprovalRequestDto>.Failure("Approval request ID cannot be empty");
        // Pending is not an accepted action, so an action can never put a request back into the
        // pending state.
        if (dto.Action != ApprovalStatus.Approved && dto.Action != ApprovalStatus.Rejected && dto.Action != ApprovalStatus.Escalated)
            return Result<ApprovalRequestDto>.Failure("Action must be Approved, Rejected, or Escalated");

        try
        {
            var request = await _requestRepository.GetByIdAsync(approvalRequestId);
            if (request == null)
                return Result<ApprovalRequestDto>.Failure("Approval request not found");
            if (request.Status != ApprovalStatus.Pending)
                return Result<ApprovalRequestDto>.Failure("Approval request is no longer pending");

            // Steps are sorted here exactly as in MapRequest, so CurrentStepIndex and each
            // action's StepIndex mean the same position in both places.
            var steps = request.WorkflowTemplate.Steps.OrderBy(s => s.StepOrder).ToList();
            // Guards the index below against running past the end of a template whose steps were
            // cut down while the request was pending.
            if (request.CurrentStepIndex >= steps.Count)
                return Result<ApprovalRequestDto>.Failure("Workflow has no more steps");

            var currentStep = steps[request.CurrentStepIndex];

            // The self-approval check runs before the role check, so a requester who holds the
            // required role is still refused unless the step allows self-approval.
            if (!currentStep.AllowSelfApproval && request.RequesterId == actorUserId)
                return Result<ApprovalRequestDto>.Failure("You cannot act on your own approval request at this step");

            // Verify actor has required role if specified
            if (currentStep.RequiredRoleId.HasValue)
            {
                var actor = await _userRepository.GetByIdAsync(actorUserId);
                // Roles come from the stored user record, not from the caller. An unknown actor,
                // or one with no roles, gets an empty list and is refused.
                var actorRoleIds = actor?.UserRoles?.Select(ur => ur.RoleId).ToList() ?? new List<Guid>();
                if (!actorRoleIds.Contains(currentStep.RequiredRoleId.Value))
                    return Result<ApprovalRequestDto>.Failure("You do not have the required role to approve this step");
            }

            // The action is recorded with the step index as it was before advancing, so the
            // history shows the step that was actually acted on.
            var action = new ApprovalAction
            {
                ApprovalRequestId = request.Id,
                ActorUserId = actorUserId,
                StepIndex = request.CurrentStepIndex,
                Action = dto.Action,
                Comment = dto.Comment,
                ActionedAt = DateTime.UtcNow
            };
            await _requestRepository.AddActionAsync(action);

            // Advance the workflow
            if (dto.Action == ApprovalStatus.Approved)
            {
                // With three steps, approving at index 2 (2 >= 3 - 1) completes the request;
                // approving at index 0 only moves it to index 1.
                if (request.CurrentStepIndex >= steps.Count - 1)
                {
                    request.Status = ApprovalStatus.Approved;
                    request.CompletedAt = DateTime.UtcNow;
                    request.Notes = dto.Comment;
                }
                else
                {
                    // The status stays Pending, so the next step's approver can act.
                    request.CurrentStepIndex++;
                }
            }
            else if (dto.Action == ApprovalStatus.Rejected)
            {
                // A rejection at any step ends the whole request at once, and no later steps run.
                request.Status = ApprovalStatus.Rejected;
                request.CompletedAt = DateTime.UtcNow;
                request.Notes = dto.Comment;
            }
            else
            {
                // Escalate: move to next step without changing status
                request.CurrentStepIndex++;
                // With three steps, escalating at index 2 moves the index to 3 and marks the
                // request Approved with a CompletedAt time. Notes is not set on this path.
                if (request.CurrentStepIndex >= steps.Count)
                {
                    request.Status = ApprovalStatus.Approved;
                    request.CompletedAt = DateTime.UtcNow;
                }
            }

            // The update is staged before the reload so the reloaded request carries the new
            // status and the action just added.
            await _requestRepository.UpdateAsync(request);
            // Reload to get updated navigation properties
            var reloaded = await _requestRepository.GetByIdAsync(request.Id);
            await _unitOfWork.SaveChangesAsync();
            return Result<ApprovalRequestDto>.Success(MapRequest(reloaded!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error taking approval action on request {RequestId}", approvalRequestId);
            return Result<ApprovalRequestDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<PagedResult<ApprovalRequestDto>>> GetInboxAsync(Guid userId, List<Guid> roleIds, ApprovalInboxFilterDto filter)
    {
        try
        {
            // The page and the total come from two separate queries. The total counts every
            // matching pending request, not only those on the requested page.
            var items = await _requestRepository.GetPendingForUserAsync(userId, roleIds, filter.Page, filter.PageSize);
            var total = await _requestRepository.CountPendingForUserAsync(userId, roleIds);
            var dtos = items.Select(MapRequest).ToList();
            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<ApprovalRequestDto>>.Success(new PagedResult<ApprovalRequestDto>(dtos, total, filter.Page, filter.PageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting approval inbox");
            return Result<PagedResult<ApprovalRequestDto>>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<int>> GetPendingCountAsync(Guid userId, List<Guid> roleIds)
    {
        try
        {
            // Same count query as the inbox total, so the badge count and the inbox paging agree
            // for the same user and roleIds.
            var count = await _requestRepository.CountPendingForUserAsync(userId, roleIds);
            await _unitOfWork.SaveChangesAsync();
            return Result<int>.Success(count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting pending approval count");
            return Result<int>.Failure($"Error: {ex.Message}");
        }
    }

    private static ApprovalWorkflowTemplateDto MapTemplate(ApprovalWorkflowTemplate t)
    {
        // The fifth constructor argument is always passed as null, so step DTOs built here carry
        // no value in that position.
        var steps = t.Steps
            .OrderBy(s => s.StepOrder)
            .Select(s => new ApprovalStepDto(s.Id, s.StepOrder, s.Name, s.RequiredRoleId, null, s.AllowSelfApproval))
            .ToList();
        return new ApprovalWorkflowTemplateDto(
            t.Id, t.Name, t.Description,
            t.ApplicableEntityTypes,
            t.IsActive,
            steps);
    }

    private static ApprovalRequestDto MapRequest(ApprovalRequest r)
    {
        var steps = r.WorkflowTemplate.Steps.OrderBy(s => s.StepOrder).ToList();
        // The current step name is null once the index has passed the last step, as after
        // escalating from the final step.
        var currentStepName = r.CurrentStepIndex < steps.Count ? steps[r.CurrentStepIndex].Name : null;
        // Actions are listed by time. A missing actor becomes "Unknown", and a StepIndex beyond
        // the current steps is named by position, e.g. index 4 becomes "Step 5".
        var actions = r.Actions
            .OrderBy(a => a.ActionedAt)
            .Select(a => new ApprovalActionDto(
                a.Id,
                a.ActorUser?.Email ?? "Unknown",
                a.StepIndex,
                a.StepIndex < steps.Count ? steps[a.StepIndex].Name : $"Step {a.StepIndex + 1}",
                a.Action,
                a.Comment,
                a.ActionedAt))
            .ToList();
        // A missing requester maps to "Unknown". WorkflowTemplate is read directly, so the request
        // must be loaded with its template.
        return new ApprovalRequestDto(
            r.Id, r.WorkflowTemplateId, r.WorkflowTemplate.Name,
            r.EntityType, r.EntityId, r.Requester?.FullName ?? "Unknown",
            r.Status, r.CurrentStepIndex, currentStepName,
            r.SubmittedAt, r.CompletedAt, actions);
    }
}
