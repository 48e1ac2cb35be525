/*
 * Declares the mobile attendance operations: home dashboard, today's record, monthly summary,
 * location validation, check-in and check-out, paged history, one day's details and a month
 * calendar. Every call except location validation is scoped by an employee id, and every call
 * returns a Result.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;

namespace HRSystem.Application.Interfaces;

public interface IMobileAttendanceService
{
    Task<Result<MobileHomeDashboardDto>> GetHomeDashboardAsync(Guid employeeId);
    Task<Result<MobileTodayAttendanceDto>> GetTodayAttendanceAsync(Guid employeeId);
    /// <summary>
    /// Year and month default to null, so callers may omit them.
    /// </summary>
    Task<Result<MobileMonthlySummaryDto>> GetMonthlySummaryAsync(Guid employeeId, int? year = null, int? month = null);
    Task<Result<LocationValidationResultDto>> ValidateLocationAsync(ValidateLocationDto dto);
    Task<Result<MobileCheckInResultDto>> CheckInAsync(Guid employeeId, MobileCheckInDto dto);
    Task<Result<MobileCheckOutResultDto>> CheckOutAsync(Guid employeeId, MobileCheckOutDto dto);
    Task<Result<PagedResult<MobileAttendanceHistoryItemDto>>> GetHistoryAsync(Guid employeeId, MobileAttendanceHistoryFilterDto filter);
    Task<Result<MobileDayDetailsDto>> GetDayDetailsAsync(Guid employeeId, DateOnly? date = null);
    Task<Result<MobileAttendanceCalendarDto>> GetCalendarAsync(Guid employeeId, int? year = null, int? month = null);
}
