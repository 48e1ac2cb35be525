/*
 * Positional records carry user account data: a full detail view with lockout and permission
 * state, a shorter list row, and the input for creating a user.
 */
namespace HRSystem.Application.DTOs;

public record UserDetailsDto(
    Guid Id,
    string Email,
    string PhoneNumber,
    string EmployeeCode,
    bool IsActive,
    DateTime? LastLoginAt,
    int FailedLoginAttempts,
    bool IsLockedOut,
    Guid? EmployeeId,
    string? EmployeeName,
    List<string> Roles,
    List<string> Permissions,
    DateTime CreatedAt,
    DateTime? UpdatedAt);

/// <summary>
/// The list row omits permissions, failed attempts and the update time.
/// </summary>
public record UserListDto(
    Guid Id,
    string Email,
    string PhoneNumber,
    string EmployeeCode,
    bool IsActive,
    DateTime? LastLoginAt,
    bool IsLockedOut,
    string? EmployeeName,
    List<string> Roles,
    DateTime CreatedAt);

/// <summary>
/// Roles are chosen here by id, while both views show role names as strings.
/// </summary>
public record CreateUserDto(
    string Email,
    string Password,
    string PhoneNumber,
    string EmployeeCode,
    Guid? EmployeeId,
    List<Guid> RoleIds);
