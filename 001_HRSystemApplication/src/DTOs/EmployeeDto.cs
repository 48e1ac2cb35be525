using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

/// <summary>
/// Employee response DTO
/// </summary>
public record EmployeeDto(
    Guid Id,
    
    // Personal Information
    string FirstName,
    string? MiddleName,
    string LastName,
    string FullName,
    string Email,
    string EmployeeCode,
    DateOnly? DateOfBirth,
    int? Age,
    Gender? Gender,
    string? GenderName,
    string? NationalId,
    string? PassportNumber,
    MaritalStatus? MaritalStatus,
    string? MaritalStatusName,
    string? Nationality,
    string? TaxId,
    IdentityType? IdentityType,
    string? IdentityTypeName,
    
    // Contact Information
    string? PhoneNumber,
    string? MobileNumber,
    string? PersonalEmail,
    string? Address,
    string? City,
    string? State,
    string? Country,
    string? PostalCode,
    
    // Employment Information
    DateOnly? HireDate,
    DateOnly? ProbationEndDate,
    DateOnly? TerminationDate,
    string? TerminationReason,
    EmploymentStatus EmploymentStatus,
    string? EmploymentStatusName,
    EmploymentType EmploymentType,
    string? EmploymentTypeName,
    string? WorkLocation,
    double? YearsOfService,
    
    // Contract Information
    DateOnly? ContractStartDate,
    DateOnly? ContractEndDate,
    int? AnnualLeaveDays,
    
    // Document References
    string? JoinAnnouncement,
    string? Headquarters,
    string? WorkingHours,
    
    // Organizational Information
    Guid? DepartmentId,
    string? DepartmentName,
    Guid? PositionId,
    string? PositionTitle,
    string? JobLevel,
    Guid? ManagerId,
    string? ManagerName,
    Guid? WorkShiftId,
    string? WorkShiftName,
    
    // Salary Information
    decimal? Salary,
    string? SalaryCurrency,
    string? PayFrequency,
    
    // Emergency Contact
    string? EmergencyContactName,
    string? EmergencyContactRelation,
    string? EmergencyContactPhone,
    
    // Additional Information
    string? ProfilePictureUrl,
    string? Notes,
    bool IsActive,
    DateTime CreatedAt,
    DateTime? UpdatedAt
);
