namespace HRSystem.Application.DTOs.Payroll;

/// <summary>
/// Lightweight format for all history or mobile list views
/// </summary>
public record MobilePayslipListItemDto(
    Guid PayrollRunId,
    Guid PayrollEntryId,
    int PeriodYear,
    int PeriodMonth,
    string PeriodLabel,
    decimal NetPay,
    decimal BasicSalary,
    string Currency,
    string StatusName,
    DateOnly? PaymentDate
);
