/*
 * Carries one pay period's salary totals, currency, payment date and ready-made display strings.
 */
namespace HRSystem.Application.DTOs.Payroll;

/// <summary>
/// PayrollRunId and PaymentDate are nullable, so a summary can lack either.
/// </summary>
public record MobilePayrollSummaryDto(
    Guid? PayrollRunId,
    int PeriodYear,
    int PeriodMonth,
    string PeriodLabel,
    string StatusName,
    decimal BasicSalary,
    decimal TotalEarnings,
    decimal TotalDeductions,
    decimal NetSalary,
    string Currency,
    DateOnly? PaymentDate,
    string PaymentDateDisplay,
    string PaymentReminder,
    bool HasPayslip
);
