/*
 * Carries edits to a payroll component picked by Id, including the IsActive flag but not
 * IsSystemComponent or CreatedAt.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.PayrollComponent;

public record UpdatePayrollComponentDto(
    Guid Id,
    string Code,
    string Name,
    ComponentType Type,
    string FormulaExpression,
    decimal? FixedAmount,
    decimal? MinCap,
    decimal? MaxCap,
    int SortOrder,
    bool IsActive);
