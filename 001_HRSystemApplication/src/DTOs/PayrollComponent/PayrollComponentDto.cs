/*
 * Returns a stored payroll component: its Id, active and system flags and creation time, alongside
 * the same fields the create record carries.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.PayrollComponent;

public record PayrollComponentDto(
    Guid Id,
    string Code,
    string Name,
    ComponentType Type,
    string FormulaExpression,
    decimal? FixedAmount,
    decimal? MinCap,
    decimal? MaxCap,
    int SortOrder,
    bool IsActive,
    bool IsSystemComponent,
    DateTime CreatedAt);
