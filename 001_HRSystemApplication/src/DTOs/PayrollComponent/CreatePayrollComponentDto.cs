/*
 * Carries the values for creating a payroll component; the Id, active flag, system flag and
 * creation time are not included.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.PayrollComponent;

public record CreatePayrollComponentDto(
    string Code,
    string Name,
    ComponentType Type,
    string FormulaExpression,
    decimal? FixedAmount,
    decimal? MinCap,
    decimal? MaxCap,
    int SortOrder);
