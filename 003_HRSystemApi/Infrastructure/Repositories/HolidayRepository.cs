/*
 * Looks up company holidays by year, by an inclusive date span, by a single date and from today
 * on, returning the lists untracked and sorted by date.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Company holidays by calendar date, in date order.
/// </summary>
public class HolidayRepository : Repository<Holiday>, IHolidayRepository
{
    public HolidayRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Filters on the stored Year field rather than on Date.
    /// </summary>
    public Task<List<Holiday>> GetByYearAsync(int year) =>
        Set.AsNoTracking().Where(h => h.Year == year).OrderBy(h => h.Date).ToListAsync();

    public Task<List<Holiday>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate) =>
        Set.AsNoTracking().Where(h => h.Date >= startDate && h.Date <= endDate).OrderBy(h => h.Date).ToListAsync();

    public Task<bool> IsHolidayAsync(DateOnly date) => Set.AnyAsync(h => h.Date == date);

    /// <summary>
    /// Tracked and unordered, so if two holidays share a date either one may come back.
    /// </summary>
    public Task<Holiday?> GetByDateAsync(DateOnly date) => Set.FirstOrDefaultAsync(h => h.Date == date);

    public Task<List<Holiday>> GetUpcomingAsync(int count = 5)
    {
        // Today's date in UTC; a holiday falling today is included.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        return Set.AsNoTracking().Where(h => h.Date >= today).OrderBy(h => h.Date).Take(count).ToListAsync();
    }
}
