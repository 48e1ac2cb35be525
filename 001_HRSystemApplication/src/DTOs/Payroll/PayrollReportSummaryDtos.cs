/*
 * Immutable positional records for payroll reporting: a monthly summary, a per-month trend point,
 * a pay allocation breakdown and a per-employee row. They hold no logic of their own, only values.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Payroll;

/// <summary>Aggregated totals for a payroll month (total employee cost + change vs prior month).</summary>
public record PayrollReportsSummaryDto(
    decimal TotalPayroll,
    decimal TotalDeductions,
    decimal TotalAdditions,
    decimal TotalEmployeeCost,
    decimal? PercentChangeFromPriorMonth,
    decimal? DeductionsPercentOfGross);

/// <summary>
/// One point of a payroll trend series, identified by Year and Month, with MonthLabel as its
/// display text.
/// </summary>
public record PayrollTrendMonthDto(
    int Year,
    int Month,
    string MonthLabel,
    decimal GrossPay,
    decimal NetPay);

/// <summary>
/// NetPayPercent is a double while the money amounts are decimal.
/// </summary>
public record PayrollAllocationDto(
    decimal NetPay,
    decimal Deductions,
    decimal Additions,
    decimal Total,
    double NetPayPercent);

/// <summary>
/// Status uses the domain PayrollEntryStatus enum; JobTitle, EmployeeCode, ProfilePictureUrl and
/// Currency may be null.
/// </summary>
public record PayrollReportEmployeeRowDto(
    Guid EmployeeId,
    string EmployeeName,
    string? JobTitle,
    string? EmployeeCode,
    decimal BaseSalary,
    decimal Additions,
    decimal Deductions,
    decimal NetPay,
    PayrollEntryStatus Status,
    string? ProfilePictureUrl,
    string? Currency);
