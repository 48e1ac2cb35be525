/*
 * Immutable records carry onboarding templates and their task definitions; the read shapes include
 * Ids, while the create and update shapes omit them.
 */
namespace HRSystem.Application.DTOs.Onboarding;

public record OnboardingTemplateDto(
    Guid Id,
    string Name,
    string? Description,
    bool IsActive,
    IReadOnlyList<OnboardingTaskDefinitionDto> TaskDefinitions
);

public record OnboardingTaskDefinitionDto(
    Guid Id,
    string Title,
    string? Description,
    int SortOrder,
    bool IsRequired,
    string? AssignedRoleId
);

public record CreateOnboardingTemplateDto(
    string Name,
    string? Description,
    List<CreateTaskDefinitionDto> TaskDefinitions
);

public record CreateTaskDefinitionDto(
    string Title,
    string? Description,
    int SortOrder,
    bool IsRequired,
    string? AssignedRoleId
);

/// <summary>
/// Unlike creation, an update also sets IsActive, and its task list reuses the creation shape, so
/// the tasks carry no Id.
/// </summary>
public record UpdateOnboardingTemplateDto(
    string Name,
    string? Description,
    bool IsActive,
    List<CreateTaskDefinitionDto> TaskDefinitions
);
