namespace HRSystem.Application.DTOs.Payroll;

/// <summary>Paging and filters for employee reports.</summary>
public record PayrollReportEmployeeFilterDto(
    int Page = 1,
    int PageSize = 20,
    int? PeriodYear = null,
    int? PeriodMonth = null,
    Guid? PayrollRunId = null,
    string? Search = null);
