/*
 * Defines the shape for reading a position and the shape for creating one.
 */
namespace HRSystem.Application.DTOs;

/// <summary>
/// Unlike the creation input, this also carries the department name, the active flag, an employee
/// count and a creation time.
/// </summary>
public record PositionDto(
    Guid Id,
    string Title,
    string Code,
    string? Description,
    Guid? DepartmentId,
    string? DepartmentName,
    decimal? MinSalary,
    decimal? MaxSalary,
    string? Currency,
    bool IsActive,
    string? Qualifications,
    int? RequiredExperienceYears,
    int EmployeeCount,
    DateTime CreatedAt
);

/// <summary>
/// Leaves out Id, IsActive, DepartmentName, EmployeeCount and CreatedAt, which PositionDto has.
/// </summary>
public record CreatePositionDto(
    string Title,
    string Code,
    string? Description,
    Guid? DepartmentId,
    decimal? MinSalary,
    decimal? MaxSalary,
    string? Currency,
    string? Qualifications,
    int? RequiredExperienceYears
);
