/*
 * Records for a user's own profile: one response combining optional employee data with account
 * data, plus two update requests of differing breadth.
 */
namespace HRSystem.Application.DTOs;
/// <summary>
/// Employee is nullable, while Account is declared non-nullable.
/// </summary>
public record MyProfileResponseDto(
    bool IsEmployeeProfile,
    EmployeeDto? Employee,
    MyAccountProfileDto Account
);
public record MyAccountProfileDto(
    Guid UserId,
    string Email,
    string PhoneNumber,
    string? EmployeeCode,
    List<string> Roles
);
/// <summary>
/// Only PhoneNumber and EmployeeCode are carried.
/// </summary>
public record UpdateMyAccountDto(
    string PhoneNumber,
    string? EmployeeCode
);
/// <summary>
/// The last ten parameters default to null, so callers may pass only the eleven leading ones.
/// </summary>
public record UpdateMyProfileDto(
    string PhoneNumber,
    string MobileNumber,
    string PersonalEmail,
    string? Address,
    string? City,
    string? State,
    string? Country,
    string? PostalCode,
    string? EmergencyContactName,
    string? EmergencyContactRelation,
    string? EmergencyContactPhone,
    string? FirstName = null,
    string? LastName = null,
    string? EmployeeCode = null,
    Guid? DepartmentId = null,
    Guid? PositionId = null,
    Guid? ManagerId = null,
    DateOnly? DateOfBirth = null,
    Domain.Enums.Gender? Gender = null,
    string? Nationality = null,
    string? ProfilePictureUrl = null
);
