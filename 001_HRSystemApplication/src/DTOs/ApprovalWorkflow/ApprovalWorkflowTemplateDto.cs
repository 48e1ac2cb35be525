/*
 * Records for approval workflow templates and their steps, in a read form and a create form
 * without ids or role names.
 */
namespace HRSystem.Application.DTOs.ApprovalWorkflow;

public record ApprovalWorkflowTemplateDto(
    Guid Id,
    string Name,
    string? Description,
    string? ApplicableEntityTypes,
    bool IsActive,
    IReadOnlyList<ApprovalStepDto> Steps);

public record ApprovalStepDto(
    Guid Id,
    int StepOrder,
    string Name,
    Guid? RequiredRoleId,
    string? RequiredRoleName,
    bool AllowSelfApproval);

/// <summary>
/// Entity types come in as a list here, but the read form holds them in one nullable string.
/// </summary>
public record CreateApprovalWorkflowTemplateDto(
    string Name,
    string? Description,
    List<string> ApplicableEntityTypes,
    List<CreateApprovalStepDto> Steps);

public record CreateApprovalStepDto(
    int StepOrder,
    string Name,
    Guid? RequiredRoleId,
    bool AllowSelfApproval);
