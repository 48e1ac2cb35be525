/*
 * Attendance calls for the client: a dashboard and per-employee summaries and daily logs over a
 * date range, paged create, read, update and delete of attendance logs, and exceptions with
 * filtering, creation, resolution and a summary. Nearly every result type is nullable, so callers
 * must handle null.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;

namespace HRSystem.Client.Services;

public interface IAttendanceService
{
    /// <summary>
    /// The date is optional; a null value leaves the day choice to the implementation.
    /// </summary>
    Task<AttendanceDashboardDto?> GetDashboardAsync(DateOnly? date = null);
    Task<EmployeeAttendanceSummaryDto?> GetEmployeeSummaryAsync(Guid employeeId, DateOnly from, DateOnly to);
    Task<List<EmployeeAttendanceDayDto>?> GetEmployeeLogsAsync(Guid employeeId, DateOnly from, DateOnly to);

    Task<PagedResult<AttendanceLogListDto>?> GetLogsAsync(AttendanceLogFilterDto filter);
    Task<AttendanceLogDto?> GetLogByIdAsync(Guid id);
    Task<AttendanceLogDto?> CreateLogAsync(CreateAttendanceLogDto dto);
    Task<AttendanceLogDto?> UpdateLogAsync(Guid id, UpdateAttendanceLogDto dto);
    Task<bool> DeleteLogAsync(Guid id);

    Task<PagedResult<AttendanceExceptionListDto>?> GetExceptionsAsync(AttendanceExceptionFilterDto filter);

    Task<AttendanceExceptionDto?> GetExceptionByIdAsync(Guid id);
    Task<AttendanceExceptionDto?> CreateExceptionAsync(CreateAttendanceExceptionDto dto);
    /// <summary>
    /// Resolution takes its own DTO instead of a general update of the exception.
    /// </summary>
    Task<AttendanceExceptionDto?> ResolveExceptionAsync(Guid id, ResolveAttendanceExceptionDto dto);
    Task<AttendanceExceptionSummaryDto?> GetExceptionSummaryAsync(DateOnly from, DateOnly to);

    /// <summary>
    /// Both the optional date and the returned count are nullable.
    /// </summary>
    Task<int?> DetectMissingPunchesAsync(DateOnly? date = null);
}
