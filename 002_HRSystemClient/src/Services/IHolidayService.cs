/*
 * Reads holidays for a DateOnly range or for a whole year.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public interface IHolidayService
{
    Task<List<HolidayDto>?> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate);
    Task<List<HolidayDto>?> GetByYearAsync(int year);
}
