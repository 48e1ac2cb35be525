/*
 * Immutable records describing an offboarding template and the task definitions it holds in a
 * read-only list.
 */
namespace HRSystem.Application.DTOs.Offboarding;

public record OffboardingTemplateDto(
    Guid Id,
    string Name,
    string? Description,
    bool IsActive,
    IReadOnlyList<OffboardingTaskDefinitionDto> TaskDefinitions
);

/// <summary>
/// AssignedRoleId is a nullable string, unlike the Guid identifiers.
/// </summary>
public record OffboardingTaskDefinitionDto(
    Guid Id,
    string Title,
    string? Description,
    int SortOrder,
    bool IsRequired,
    string? AssignedRoleId
);
