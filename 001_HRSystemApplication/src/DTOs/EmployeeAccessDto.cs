using System.ComponentModel.DataAnnotations;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.DTOs;

// ===================== Admin "Employee Logins" list/filter =====================
public record EmployeeAccessFilterDto(
    string? SearchTerm,
    Guid? RoleId,
    bool? HasLogin,          // null = all, true = only linked, false = only without login
    int Page = 1,
    int PageSize = 20
);

/// <summary>
/// One row of the Employee Logins list; HasLogin and UserId both describe the login link and should
/// agree.
/// </summary>
public record EmployeeAccessDto(
    Guid EmployeeId,
    string EmployeeName,
    string? Email,
    string EmployeeCode,
    string? DepartmentName,
    Guid? UserId,            // null = employee has no login
    bool HasLogin,
    bool IsUserActive,
    List<string> Roles,      // role names currently assigned (empty if no login or no roles)
    List<Guid> RoleIds
);

// ===================== Assign / Update roles =====================
public record AssignEmployeeRolesDto(
    [Required] List<Guid> RoleIds    // empty list = remove all roles
);

/// <summary>
/// Result of a role assignment; LoginCreated tells the caller whether TemporaryPassword carries a
/// value to show.
/// </summary>
public record AssignEmployeeRolesResultDto(
    EmployeeAccessDto Access,
    bool LoginCreated,
    string? TemporaryPassword   // set only when a new login account is created here
);

/// <summary>
/// Carries the submitted token to be checked.
/// </summary>
public record ValidateTokenDto(string Token);
