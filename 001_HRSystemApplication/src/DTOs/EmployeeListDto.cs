using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

/// <summary>
/// Datu tabula saraksta rindai, optimizēta priekš darbinieku tabulas.
/// </summary>
public record EmployeeListDto(
    Guid Id,
    string FullName,
    string Email,
    string EmployeeCode,
    string? ProfilePictureUrl,
    string? DepartmentName,
    string? PositionTitle,
    EmploymentStatus EmploymentStatus,
    string EmploymentStatusName,
    EmploymentType EmploymentType,
    string EmploymentTypeName,
    DateOnly? HireDate,
    bool IsActive
);
