/*
 * Immutable record describing one employee's entry within a payroll run, combining pay amounts
 * with display details such as job title, optional profile picture and currency.
 */
namespace HRSystem.Application.DTOs.Payroll;

public record PayrollRunLineDto(
    Guid EntryId,
    Guid EmployeeId,
    string EmployeeName,
    string JobTitle,
    string EmployeeCode,
    string DepartmentName,
    decimal BaseSalary,
    decimal Additions,
    decimal Deductions,
    decimal NetPay,
    string? ProfilePictureUrl,
    string? BankAccountLastDigits,
    string Currency
);
