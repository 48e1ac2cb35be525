/*
 * Repository for attendance logs: filtered paging, lookups by employee and date or date range,
 * per-date and per-employee status counts, recent logs, average check-in time, total hours over a
 * range, and bulk insert.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IAttendanceLogRepository : IRepository<AttendanceLog>
{
    Task<PagedResult<AttendanceLog>> GetPagedAsync(AttendanceLogFilterDto filter);
    Task<List<AttendanceLog>> GetByEmployeeAndDateRangeAsync(Guid employeeId, DateOnly from, DateOnly to);
    Task<List<AttendanceLog>> GetByDateAsync(DateOnly date);
    /// <summary>
    /// Returns at most one log, or null, for an employee and date, whereas
    /// GetTrackedByEmployeeAndDateAsync below returns a list for the same pair.
    /// </summary>
    Task<AttendanceLog?> GetByEmployeeAndDateAsync(Guid employeeId, DateOnly date);
    /// <summary>All non-ExcludeFromCalculation rows for (employee, date), newest CheckInTime first.</summary>
    Task<List<AttendanceLog>> GetTrackedByEmployeeAndDateAsync(Guid employeeId, DateOnly date);
    Task<bool> ExistsForEmployeeDateAsync(Guid employeeId, DateOnly date, Guid? excludeId = null);
    Task<Dictionary<AttendanceStatus, int>> GetCountByStatusForDateAsync(DateOnly date);
    Task<Dictionary<AttendanceStatus, int>> GetEmployeeStatusCountsAsync(Guid employeeId, DateOnly from, DateOnly to);
    Task<List<AttendanceLog>> GetRecentLogsAsync(int count = 10);
    /// <summary>
    /// The result is nullable, so callers must handle a period that yields no average.
    /// </summary>
    Task<TimeSpan?> GetAverageCheckInAsync(Guid employeeId, DateOnly from, DateOnly to);
    Task<decimal> GetTotalHoursAsync(Guid employeeId, DateOnly from, DateOnly to);
    Task<List<AttendanceLog>> AddRangeAsync(List<AttendanceLog> logs);
}
