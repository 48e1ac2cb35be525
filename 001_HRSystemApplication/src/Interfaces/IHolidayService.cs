/*
 * Declares holiday operations as Result-wrapped HolidayDto values, covering reads, edits, a
 * single-date holiday check and copying holidays between years.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Service interface for Holiday operations
/// </summary>
public interface IHolidayService
{
    Task<Result<HolidayDto?>> GetByIdAsync(Guid id);
    Task<Result<List<HolidayDto>>> GetByYearAsync(int year);
    Task<Result<List<HolidayDto>>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate);
    Task<Result<List<HolidayDto>>> GetUpcomingAsync(int count = 5);
    Task<Result<HolidayDto>> CreateAsync(CreateHolidayDto dto);
    Task<Result<HolidayDto>> UpdateAsync(UpdateHolidayDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
    /// <summary>
    /// The check wraps its bool in a Result rather than returning it bare.
    /// </summary>
    Task<Result<bool>> IsHolidayAsync(DateOnly date);
    /// <summary>
    /// Copy takes a source and a target year and returns a list of HolidayDto.
    /// </summary>
    Task<Result<List<HolidayDto>>> CopyToYearAsync(int sourceYear, int targetYear);
}
