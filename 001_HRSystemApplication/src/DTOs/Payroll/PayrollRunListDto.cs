/*
 * Summarizes a payroll run with its period, status, gross and net totals, entry count and
 * currency.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Payroll;

public record PayrollRunListDto(
    Guid Id,
    int PeriodYear,
    int PeriodMonth,
    PayrollRunStatus Status,
    decimal TotalGrossPay,
    decimal TotalNetPay,
    int EntryCount,
    string Currency
);
