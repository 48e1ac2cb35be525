/*
 * Names the status a payroll run should be moved to.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Payroll;

public record TransitionPayrollRunDto(
    PayrollRunStatus TargetStatus
);
