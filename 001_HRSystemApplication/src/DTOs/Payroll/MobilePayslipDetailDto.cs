using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Payroll;

/// <summary>
/// Detailed view of a payslip for mobile viewing
/// </summary>
public record MobilePayslipDetailDto(
    Guid PayrollRunId,
    Guid PayrollEntryId,
    int PeriodYear,
    int PeriodMonth,
    string PeriodLabel,
    string StatusName,

    // Salary components
    decimal BasicSalary,
    decimal TotalEarnings,
    decimal TotalDeductions,
    decimal NetSalary,
    string Currency,

    // Period dates
    DateOnly? PeriodStart,
    DateOnly? PeriodEnd,
    string PayPeriodDisplay,

    // Payment info
    DateOnly? PaymentDate,
    string PaymentDateDisplay,
    string? PaymentMethod,

    // Employee info
    string? DepartmentName,

    // Breakdown
    IReadOnlyList<PayStatementLineDto> Earnings,
    IReadOnlyList<PayStatementLineDto> Deductions
);

/// <summary>
/// Filter for mobile payslip list
/// </summary>
public record MobilePayslipFilterDto(
    int? Year = null,
    int Page = 1,
    int PageSize = 12
);
