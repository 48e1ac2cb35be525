/*
 * Carries the identifying fields of an employee found by a payroll search.
 */
namespace HRSystem.Client.Services;

public record PayrollEmployeeSearchDto(Guid Id, string FullName, string Email, string EmployeeCode);
