/*
 * Holds the period year, month and optional notes for creating a payroll run.
 */
namespace HRSystem.Application.DTOs.Payroll;

public record CreatePayrollRunDto(
    int     PeriodYear,
    int     PeriodMonth,
    string? Notes
);
