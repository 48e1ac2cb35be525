/*
 * Timesheet operations: fetching single or paged timesheets, generating them for a period,
 * changing status, sending to payroll, checking send-to-payroll eligibility for a period and
 * summarizing a period.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;

namespace HRSystem.Application.Interfaces;

public interface ITimesheetService
{
    Task<Result<TimesheetDto>> GetByIdAsync(Guid id);
    Task<Result<PagedResult<TimesheetListDto>>> GetPagedAsync(TimesheetFilterDto filter);
    /// <summary>
    /// The Result holds an int count rather than the generated timesheets.
    /// </summary>
    Task<Result<int>> GenerateTimesheetsAsync(DateOnly periodStart, DateOnly periodEnd);
    Task<Result<TimesheetDto>> UpdateStatusAsync(UpdateTimesheetStatusDto dto);
    /// <summary>
    /// Also returns an int count inside its Result.
    /// </summary>
    Task<Result<int>> SendToPayrollAsync(SendToPayrollDto dto);
    Task<Result<SendToPayrollEligibilityDto>> GetSendToPayrollEligibilityAsync(
        DateOnly periodStart,
        DateOnly periodEnd);
    Task<Result<TimesheetSummaryDto>> GetSummaryAsync(DateOnly periodStart, DateOnly periodEnd);
}
