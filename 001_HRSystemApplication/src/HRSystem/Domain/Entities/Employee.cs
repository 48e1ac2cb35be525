/*
 * Holds an employee's personal, identity, job, pay, bank, leave and emergency-contact data, with
 * links to department, position, manager, work shift and user. Three values are worked out on each
 * read rather than stored: FullName, Age from DateOfBirth, and YearsOfService from HireDate. Age
 * and YearsOfService are measured against today's UTC date, so they change from day to day without
 * any write.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class Employee : BaseEntity
{
    public string EmployeeCode { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string? MiddleName { get; set; }
    public string LastName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? PersonalEmail { get; set; }
    public string? PhoneNumber { get; set; }
    public string? MobileNumber { get; set; }
    public DateOnly? DateOfBirth { get; set; }
    public Gender? Gender { get; set; }
    public MaritalStatus? MaritalStatus { get; set; }
    public string? Nationality { get; set; }
    public IdentityType? IdentityType { get; set; }
    public string? NationalId { get; set; }
    public string? PassportNumber { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? Country { get; set; }
    public string? PostalCode { get; set; }
    public string? ProfilePictureUrl { get; set; }
    public Guid? DepartmentId { get; set; }
    public Department? Department { get; set; }
    public Guid? PositionId { get; set; }
    public Position? Position { get; set; }
    /// <summary>
    /// The manager is another Employee, so employees form a reporting chain.
    /// </summary>
    public Guid? ManagerId { get; set; }
    public Employee? Manager { get; set; }
    public Guid? WorkShiftId { get; set; }
    public WorkShift? WorkShift { get; set; }
    /// <summary>
    /// This is a plain string, so nothing here limits it to the names in JobLevelConstants.All.
    /// </summary>
    public string? JobLevel { get; set; }
    public EmploymentStatus EmploymentStatus { get; set; }
    public EmploymentType EmploymentType { get; set; }
    public DateOnly? HireDate { get; set; }
    public DateOnly? ProbationEndDate { get; set; }
    public DateOnly? ContractStartDate { get; set; }
    public DateOnly? ContractEndDate { get; set; }
    public DateOnly? TerminationDate { get; set; }
    public string? TerminationReason { get; set; }
    public string? WorkLocation { get; set; }
    public string? Headquarters { get; set; }
    public string? WorkingHours { get; set; }
    public decimal? Salary { get; set; }
    public string? SalaryCurrency { get; set; }
    public string? PayFrequency { get; set; }
    public string? BankName { get; set; }
    public string? BankAccountNumber { get; set; }
    public string? BankRoutingNumber { get; set; }
    public string? TaxId { get; set; }
    public int? AnnualLeaveDays { get; set; }
    public string? EmergencyContactName { get; set; }
    public string? EmergencyContactPhone { get; set; }
    public string? EmergencyContactRelation { get; set; }
    public string? EmergencyContactName2 { get; set; }
    public string? EmergencyContactPhone2 { get; set; }
    public string? JoinAnnouncement { get; set; }
    public string? Notes { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    /// <summary>
    /// Defaults to true. Nothing in this class ties it to EmploymentStatus or TerminationDate.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public User? User { get; set; }

    /// <summary>
    /// MiddleName is not part of it.
    /// </summary>
    public string FullName => $"{FirstName} {LastName}";

    public int? Age
    {
        get
        {
            // Without a birth date there is no age.
            if (!DateOfBirth.HasValue)
                return null;
            // Uses the UTC date, so near midnight it can differ from the local date.
            var today = DateOnly.FromDateTime(DateTime.UtcNow);
            // A first guess from calendar years alone, corrected on the next line.
            var age = today.Year - DateOfBirth.Value.Year;
            // If the birthday has not yet come this year, one is taken off. Born in August and
            // asked in June thirty years later, the guess is 30, but the birth date falls after
            // today minus 30 years, so the result is 29. Someone born on 29 February is counted a
            // year older only from 1 March in other years, because AddYears moves that date to 28
            // February.
            return DateOfBirth.Value > today.AddYears(-age) ? age - 1 : age;
        }
    }

    /// <summary>
    /// Days from midnight on the hire date to today (UTC), divided by 365.25 and rounded to one
    /// decimal. For example, 1000 days gives 2.738, which rounds to 2.7. A future hire date gives a
    /// negative value, and no hire date gives null.
    /// </summary>
    public double? YearsOfService => HireDate.HasValue
        ? Math.Round((DateTime.UtcNow.Date - HireDate.Value.ToDateTime(TimeOnly.MinValue)).TotalDays / 365.25, 1)
        : null;
}
