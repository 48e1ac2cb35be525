/*
 * Bundles one payroll run's status and totals with its per-employee rows for a dashboard view.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Payroll;

/// <summary>
/// The run id is nullable, so a dashboard can carry no run id.
/// </summary>
public record PayrollDashboardDto(
    Guid?                          PayrollRunId,
    PayrollRunStatus               RunStatus,
    decimal                        TotalPayroll,
    int                            EmployeeCount,
    decimal                        TotalDeductions,
    decimal                        TotalAdditions,
    IReadOnlyList<PayrollDashboardRowDto> Rows
);
