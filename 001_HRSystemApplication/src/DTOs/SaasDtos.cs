/*
 * Positional records bundle the inputs for trial signup, standalone trial start and tenant update,
 * plus a user view with roles and permissions.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;
public record TrialSignupDto(
    string CompanyName,
    string Domain,
    string AdminEmail,
    string AdminPassword,
    string? DatabaseName = null);

public record StartStandaloneTrialDto(
    string CompanyName,
    string Domain,
    string AdminEmail,
    string AdminPassword,
    string? DatabaseServer = null,
    string? DatabaseName = null);

/// <summary>
/// MaxEmployees defaults to null when omitted, since default for int? is null.
/// </summary>
public record UpdateTenantDto(
    Guid Id,
    string Name,
    SubscriptionPlan Plan,
    DateTime? ExpireDate,
    int? MaxEmployees = default);

/// <summary>
/// Record equality compares the Roles and Permissions lists by reference, not by their contents.
/// </summary>
public record UserDto(
    Guid Id,
    string Email,
    string? PhoneNumber,
    string? EmployeeCode,
    bool IsActive,
    List<string> Roles,
    List<string> Permissions);
