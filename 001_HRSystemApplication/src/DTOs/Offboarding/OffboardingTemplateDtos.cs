/*
 * Input records for creating or updating an offboarding template together with its task
 * definitions.
 */
namespace HRSystem.Application.DTOs.Offboarding;

public record CreateOffboardingTemplateDto(
    string Name,
    string? Description,
    List<CreateTaskDefinitionDto> TaskDefinitions);

public record CreateTaskDefinitionDto(
    string Title,
    string? Description,
    int SortOrder,
    bool IsRequired,
    string? AssignedRoleId);

/// <summary>
/// Updates reuse CreateTaskDefinitionDto, so task definitions here carry no Id; IsActive is the
/// only added field.
/// </summary>
public record UpdateOffboardingTemplateDto(
    string Name,
    string? Description,
    bool IsActive,
    List<CreateTaskDefinitionDto> TaskDefinitions);
