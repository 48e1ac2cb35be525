/*
 * Repository for attendance exceptions with filtered paging, per-employee date-range lookup, an
 * existence check by employee, date and type, and aggregate figures such as counts by type, counts
 * for a date, pending counts for a period and average resolution time in hours.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IAttendanceExceptionRepository : IRepository<AttendanceException>
{
    Task<PagedResult<AttendanceException>> GetPagedAsync(AttendanceExceptionFilterDto filter);
    Task<List<AttendanceException>> GetByEmployeeAndDateRangeAsync(Guid employeeId, DateOnly from, DateOnly to);
    Task<bool> ExistsForEmployeeDateTypeAsync(Guid employeeId, DateOnly date, AttendanceExceptionType type, Guid? excludeId = null);
    Task<Dictionary<AttendanceExceptionType, int>> GetCountByTypeAsync(DateOnly from, DateOnly to);
    Task<int> GetCountForDateAsync(DateOnly date);
    Task<List<AttendanceException>> GetPendingAsync();
    Task<int> CountPendingForPeriodAsync(DateOnly periodStart, DateOnly periodEnd);
    Task<decimal> GetAverageResolutionTimeHoursAsync(DateOnly from, DateOnly to);
}
