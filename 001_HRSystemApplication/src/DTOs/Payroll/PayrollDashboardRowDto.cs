/*
 * Immutable positional record carrying one employee's salary, deduction and net pay figures plus
 * entry status for a payroll dashboard row.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Payroll;

public record PayrollDashboardRowDto(
    Guid EmployeeId,
    string EmployeeName,
    string EmployeeCode,
    string DepartmentName,
    decimal BaseSalary,
    decimal Deductions,
    decimal NetPay,
    PayrollEntryStatus Status
);
