using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Payroll;

/// <summary>
/// Response DTO for payroll adjustment with employee info
/// </summary>
public record PayrollAdjustmentDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    string EmployeeCode,
    string? ProfilePictureUrl,
    Guid? PayrollRunId,
    PayrollAdjustmentType AdjustmentType,
    decimal Amount,
    DateOnly EffectiveDate,
    string? Reason
);

/// <summary>
/// Request DTO for creating payroll adjustment
/// </summary>
public record CreatePayrollAdjustmentDto(
    Guid EmployeeId,
    Guid? PayrollRunId,
    PayrollAdjustmentType AdjustmentType,
    decimal Amount,
    DateOnly EffectiveDate,
    string? Reason
);

/// <summary>
/// Request DTO for updating payroll adjustment
/// Note: EmployeeId cannot be changed after creation
/// </summary>
public record UpdatePayrollAdjustmentDto(
    Guid? PayrollRunId,
    PayrollAdjustmentType AdjustmentType,
    decimal Amount,
    DateOnly EffectiveDate,
    string? Reason
);

/// <summary>
/// Filter DTO for querying payroll adjustments
/// </summary>
public record PayrollAdjustmentFilterDto(
    int Page = 1,
    int PageSize = 20,
    int? PeriodYear = null,
    int? PeriodMonth = null,
    Guid? PayrollRunId = null,
    Guid? EmployeeId = null,
    PayrollAdjustmentType? AdjustmentType = null,
    string? Search = null
);
