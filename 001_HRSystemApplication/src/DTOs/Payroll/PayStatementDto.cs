/*
 * Payslip data shapes: a statement holds employee and period details, separate earnings and
 * deductions line lists, and stored totals, net salary and currency.
 */
namespace HRSystem.Application.DTOs.Payroll;

/// <summary>
/// One payslip line, with an optional secondary label and a muted flag.
/// </summary>
public record PayStatementLineDto(
    string Label,
    string? SubLabel,
    decimal Amount,
    bool IsMuted);

/// <summary>Single-employee payslip for a payroll run.</summary>
public record PayStatementDto(
    Guid PayrollRunId,
    int PeriodYear,
    int PeriodMonth,
    Guid EmployeeId,
    string EmployeeName,
    string JobTitle,
    string EmployeeCode,
    string DepartmentName,
    string PaymentMethodSummary,
    DateOnly? PaymentDate,
    IReadOnlyList<PayStatementLineDto> Earnings,
    IReadOnlyList<PayStatementLineDto> Deductions,
    decimal TotalEarnings,
    decimal TotalDeductions,
    decimal NetSalary,
    string Currency);
