/*
 * Records that carry an employee's offboarding instance, with its template, termination details
 * and nested task items.
 */
namespace HRSystem.Application.DTOs.Offboarding;

public record OffboardingInstanceDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    Guid TemplateId,
    string TemplateName,
    bool IsCompleted,
    DateTime? CompletedAt,
    DateTime? TerminationDate,
    string? TerminationReason,
    IReadOnlyList<OffboardingTaskItemDto> Tasks);

/// <summary>
/// SortOrder is a plain integer, and these records do not themselves sort Tasks.
/// </summary>
public record OffboardingTaskItemDto(
    Guid Id,
    string Title,
    string? Description,
    bool IsCompleted,
    DateTime? CompletedAt,
    int SortOrder);
