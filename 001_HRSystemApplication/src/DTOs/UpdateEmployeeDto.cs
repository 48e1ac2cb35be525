/*
 * Carries the values for changing one employee, grouped as identity, documents, contact,
 * employment terms, organization links, pay and bank data, emergency contacts and free-form
 * fields. The enum types come from the domain layer, and DateOnly from System, so dates carry no
 * time part.
 */
using HRSystem.Domain.Enums;
using System;

namespace HRSystem.Application.DTOs
{
    /// <summary>
    /// As a positional record, each parameter becomes a public init-only property, and two
    /// instances are equal when every value matches. Only Id, EmploymentStatus and EmploymentType
    /// are non-nullable, so these three always hold a value while any other field may be null.
    /// </summary>
    public record UpdateEmployeeDto(
     Guid Id,
     // WHO THE PERSON IS
     string? FirstName, string? MiddleName, string? LastName, string? Email,
     string? EmployeeCode, DateOnly? DateOfBirth, Gender? Gender,

     // NATIONALITY AND IDENTIFICATION DOCUMENTS
     string? NationalId, string? PassportNumber, MaritalStatus? MaritalStatus,
     string? Nationality, string? TaxId, IdentityType? IdentityType,

     //WHERE TO CONTACT THEM
     string? PhoneNumber, string? MobileNumber, string? PersonalEmail,
     string? Address, string? City, string? State, string? Country,
     string? PostalCode,

     //EMPLOYMENT DETAILS: WHEN THEY JOINED AND THE CONDITIONS
     DateOnly? HireDate, DateOnly? ProbationEndDate,
     DateOnly? TerminationDate, string? TerminationReason, EmploymentStatus EmploymentStatus,
     EmploymentType EmploymentType, string? WorkLocation, DateOnly? ContractStartDate,
     DateOnly? ContractEndDate, int? AnnualLeaveDays, string? JoinAnnouncement,
     string? Headquarters, string? WorkingHours,

     //ORGANIZATION STRUCTURE RELATIONSHIP
     Guid? DepartmentId, Guid? PositionId, string? JobLevel, Guid? ManagerId,
     Guid? WorkShiftId,

     //COMPENSATION AND BANK ACCOUNT
     decimal? Salary, string? SalaryCurrency, string? PayFrequency,
     string? BankName, string? BankAccountNumber, string? BankRoutingNumber,

     // EMERGENCY CONTACTS
     string? EmergencyContactName, string? EmergencyContactRelation,
     string? EmergencyContactPhone, string? EmergencyContactName2,
     string? EmergencyContactPhone2,

     // MISCELLANEOUS
     string? ProfilePictureUrl, string? Notes,
     string? CustomField1, string? CustomField2, string? CustomField3
     );
}
