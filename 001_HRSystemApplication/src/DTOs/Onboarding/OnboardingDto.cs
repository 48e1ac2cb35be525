/*
 * Immutable records describing one employee's onboarding instance, built from a template, and its
 * task items.
 */
namespace HRSystem.Application.DTOs.Onboarding;

public record OnboardingInstanceDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    Guid TemplateId,
    string TemplateName,
    bool IsCompleted,
    DateTime? CompletedAt,
    IReadOnlyList<OnboardingTaskItemDto> Tasks
);

/// <summary>
/// CompletedAt is nullable, so it can stay empty until the task is done.
/// </summary>
public record OnboardingTaskItemDto(
    Guid Id,
    string Title,
    string? Description,
    bool IsCompleted,
    DateTime? CompletedAt,
    int SortOrder
);

/// <summary>
/// Carries only the task's identifier.
/// </summary>
public record CompleteOnboardingTaskDto(Guid TaskId);
