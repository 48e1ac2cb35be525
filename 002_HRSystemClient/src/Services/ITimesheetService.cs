/*
 * Declares timesheet calls. Generation, payroll eligibility and summary each take a DateOnly start
 * and end for the period. GenerateTimesheetsAsync and SendToPayrollAsync return a nullable int,
 * not a DTO.
 */
using System.Net.Http.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;

namespace HRSystem.Client.Services;

public interface ITimesheetService
{
    Task<PagedResult<TimesheetListDto>?> GetTimesheetsAsync(TimesheetFilterDto filter);
    Task<TimesheetDto?> GetTimesheetByIdAsync(Guid id);
    Task<int?> GenerateTimesheetsAsync(DateOnly periodStart, DateOnly periodEnd);
    Task<TimesheetDto?> UpdateTimesheetStatusAsync(Guid id, UpdateTimesheetStatusDto dto);
    Task<int?> SendToPayrollAsync(SendToPayrollDto dto);
    Task<SendToPayrollEligibilityDto?> GetSendToPayrollEligibilityAsync(DateOnly periodStart, DateOnly periodEnd);
    Task<TimesheetSummaryDto?> GetSummaryAsync(DateOnly periodStart, DateOnly periodEnd);
}
