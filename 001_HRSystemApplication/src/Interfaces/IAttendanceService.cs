/*
 * Application service for attendance logs and attendance exceptions, each with lookup by id,
 * filtered paging and creation, plus a dashboard, per-employee summaries and day lists, late and
 * overtime recalculation, and missing-punch detection. Every method returns its value wrapped in
 * Result, and paged listings return PagedResult of list-shaped DTOs rather than full detail DTOs.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IAttendanceService
{
    #region AttendanceLog

    Task<Result<AttendanceLogDto>> GetLogByIdAsync(Guid id);
    Task<Result<PagedResult<AttendanceLogListDto>>> GetLogsPagedAsync(AttendanceLogFilterDto filter);
    Task<Result<AttendanceLogDto>> CreateLogAsync(CreateAttendanceLogDto dto);
    /// <summary>
    /// Unlike delete, update takes no separate id argument; everything comes through
    /// UpdateAttendanceLogDto.
    /// </summary>
    Task<Result<AttendanceLogDto>> UpdateLogAsync(UpdateAttendanceLogDto dto);
    Task<Result<bool>> DeleteLogAsync(Guid id);
    Task<Result<AttendanceDashboardDto>> GetDashboardAsync(DateOnly? date = null);
    /// <summary>
    /// Takes the same employee id and from/to pair as GetEmployeeLogsAsync below, which returns the
    /// day-by-day rows instead of a summary.
    /// </summary>
    Task<Result<EmployeeAttendanceSummaryDto>> GetEmployeeSummaryAsync(Guid employeeId, DateOnly from, DateOnly to);
    Task<Result<List<EmployeeAttendanceDayDto>>> GetEmployeeLogsAsync(Guid employeeId, DateOnly from, DateOnly to);
    /// <summary>Re-apply late + overtime rules from company settings to existing logs in an employee-centric period (e.g. month). Does not change check-in/out times.</summary>
    Task<Result<int>> RecalculateLateAndOvertimeForEmployeePeriodAsync(Guid employeeId, DateOnly from, DateOnly to);
    #endregion

    #region AttendanceException

    Task<Result<AttendanceExceptionDto>> GetExceptionByIdAsync(Guid id);
    Task<Result<PagedResult<AttendanceExceptionListDto>>> GetExceptionsPagedAsync(AttendanceExceptionFilterDto filter);
    Task<Result<AttendanceExceptionDto>> CreateExceptionAsync(CreateAttendanceExceptionDto dto);
    /// <summary>
    /// Resolving, like updating a log, takes only a DTO and no separate id.
    /// </summary>
    Task<Result<AttendanceExceptionDto>> ResolveExceptionAsync(ResolveAttendanceExceptionDto dto);
    Task<Result<AttendanceExceptionSummaryDto>> GetExceptionSummaryAsync(DateOnly from, DateOnly to);
    /// <summary>
    /// Works on a single date and reports its outcome as an integer.
    /// </summary>
    Task<Result<int>> DetectMissingPunchExceptionsAsync(DateOnly date);
    #endregion
}
