/*
 * Positional record carrying bonus and deduction totals plus the count of active adjustments.
 */
namespace HRSystem.Application.DTOs.Payroll;

public record PayrollAdjustmentSummaryDto(
    decimal TotalBonuses,
    decimal TotalDeductions,
    int ActiveAdjustmentsCount);
