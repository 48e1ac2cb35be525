/*
 * Describes a payroll run: its period, status, processing and payment times, notes, and pay totals
 * in one currency.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Payroll;

/// <summary>
/// Period dates, timestamps and notes may be null; the five totals always hold a decimal.
/// </summary>
public record PayrollRunDto(
    Guid              Id,
    int               PeriodYear,
    int               PeriodMonth,
    DateOnly?         PeriodStartDate,
    DateOnly?         PeriodEndDate,
    PayrollRunStatus  Status,
    DateTime?         ProcessedAt,
    DateTime?         PaidAt,
    string?           Notes,
    decimal           TotalGrossPay,
    decimal           TotalDeductions,
    decimal           TotalAdditions,
    decimal           TotalNetPay,
    decimal           TotalEmployerCost,
    string            Currency
);
