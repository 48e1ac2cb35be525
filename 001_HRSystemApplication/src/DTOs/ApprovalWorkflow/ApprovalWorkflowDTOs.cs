/*
 * Records that carry approval workflow data in and out of the application layer: template updates
 * with their steps, a submitted request with its action history, and the inputs for submitting an
 * entity or acting on a request.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.ApprovalWorkflow;

public record UpdateApprovalWorkflowTemplateDto(
    string Name,
    string? Description,
    List<string> ApplicableEntityTypes,
    bool IsActive,
    List<CreateApprovalStepDto> Steps);

public record ApprovalRequestDto(
    Guid Id,
    Guid WorkflowTemplateId,
    string WorkflowName,
    ApprovalEntityType EntityType,
    Guid EntityId,
    string RequesterName,
    ApprovalStatus Status,
    int CurrentStepIndex,
    string? CurrentStepName,
    DateTime SubmittedAt,
    DateTime? CompletedAt,
    IReadOnlyList<ApprovalActionDto> Actions);

/// <summary>
/// The decision recorded at a step reuses the ApprovalStatus enum, not a separate action type.
/// </summary>
public record ApprovalActionDto(
    Guid Id,
    string ActorName,
    int StepIndex,
    string? StepName,
    ApprovalStatus Action,
    string? Comment,
    DateTime ActionedAt);

public record SubmitForApprovalDto(
    Guid WorkflowTemplateId,
    ApprovalEntityType EntityType,
    Guid EntityId);

/// <summary>
/// Comment is optional; Action is an ApprovalStatus value.
/// </summary>
public record TakeApprovalActionDto(
    ApprovalStatus Action,
    string? Comment);
