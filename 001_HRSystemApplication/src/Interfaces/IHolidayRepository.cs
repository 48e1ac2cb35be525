/*
 * Declares holiday lookups by year, date range or single date over the generic repository.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Repository interface for Holiday operations
/// </summary>
public interface IHolidayRepository : IRepository<Holiday>
{
    Task<List<Holiday>> GetByYearAsync(int year);
    Task<List<Holiday>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate);
    Task<bool> IsHolidayAsync(DateOnly date);
    Task<Holiday?> GetByDateAsync(DateOnly date);
    /// <summary>
    /// Upcoming defaults to 5 holidays when no count is given.
    /// </summary>
    Task<List<Holiday>> GetUpcomingAsync(int count = 5);
}
