/*
 * Immutable records for position data: one holds every editable field for an update, the other a
 * short id, title, code and department name.
 */
using System;
namespace HRSystem.Application.DTOs;

public record UpdatePositionDto(
    Guid Id,
    string Title,
    string Code,
    string? Description,
    Guid? DepartmentId,
    decimal? MinSalary,
    decimal? MaxSalary,
    string? Currency,
    bool IsActive,
    string? Qualifications,
    int? RequiredExperienceYears
);

/// <summary>
/// Unlike the update record, DepartmentName here is a non-nullable string.
/// </summary>
public record PositionSelectDto(
    Guid Id,
    string Title,
    string Code,
    string DepartmentName
);
