/*
 * Reads calendar events for lists, paging and single-event edits. List queries start from an
 * untracked base that loads the department and participants. The calendar methods keep active
 * events only and share one chronological order. The paged search starts from all events and sorts
 * by a column the caller names.
 */
using System.Linq.Expressions;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Calendar events with their department and participants; the calendar lists show active events only.
/// </summary>
public class EventRepository : Repository<Event>, IEventRepository
{
    public EventRepository(TenantDbContext context) : base(context) { }

    private IQueryable<Event> Listed => Set.AsNoTracking()
        .Include(e => e.Department)
        .Include(e => e.Participants);

    private IQueryable<Event> ActiveListed => Listed.Where(e => e.IsActive);

    /// <summary>
    /// Tracked, and loaded deeper than the lists: each participant comes with its employee and that
    /// employee's department.
    /// </summary>
    public override Task<Event?> GetByIdAsync(Guid id) =>
        Set.Include(e => e.Department)
            .Include(e => e.Participants).ThenInclude(p => p.Employee).ThenInclude(emp => emp!.Department)
            .FirstOrDefaultAsync(e => e.Id == id);

    public Task<List<Event>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, Guid? departmentId = null)
    {
        // Inclusive overlap: an event crossing either edge of the range, or covering the whole
        // range, is kept.
        var query = ActiveListed.Where(e => e.StartDate <= endDate && e.EndDate >= startDate);
        if (departmentId.HasValue)
            query = query.Where(e => e.DepartmentId == departmentId.Value);
        return Chronological(query).ToListAsync();
    }

    public Task<List<Event>> GetUpcomingAsync(int count = 10)
    {
        // Midnight UTC today, so events later today count, while one that began yesterday and is
        // still running does not.
        var today = DateTime.UtcNow.Date;
        return Chronological(ActiveListed.Where(e => e.StartDate >= today)).Take(count).ToListAsync();
    }

    public Task<List<Event>> GetByTypeAsync(EventType type) =>
        Chronological(ActiveListed.Where(e => e.Type == type)).ToListAsync();

    public Task<List<Event>> GetByDepartmentAsync(Guid departmentId) =>
        Chronological(ActiveListed.Where(e => e.DepartmentId == departmentId)).ToListAsync();

    public async Task<PagedResult<Event>> GetPagedAsync(EventFilterDto filter)
    {
        // Starts from all events, active or not; filter.IsActive narrows to one side only when it
        // is set.
        var query = Listed;
        if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
        {
            // The trimmed term is matched as one phrase; the null checks skip events that lack a
            // description or location.
            var term = filter.SearchTerm.Trim();
            query = query.Where(e => e.Title.Contains(term)
                || (e.Description != null && e.Description.Contains(term))
                || (e.Location != null && e.Location.Contains(term)));
        }
        if (filter.Type.HasValue)
            query = query.Where(e => e.Type == filter.Type.Value);
        if (filter.DepartmentId.HasValue)
            query = query.Where(e => e.DepartmentId == filter.DepartmentId.Value);
        if (filter.StartDateFrom.HasValue)
            query = query.Where(e => e.StartDate >= filter.StartDateFrom.Value);
        if (filter.StartDateTo.HasValue)
            query = query.Where(e => e.StartDate <= filter.StartDateTo.Value);
        if (filter.IsActive.HasValue)
            query = query.Where(e => e.IsActive == filter.IsActive.Value);

        return await Sort(query, filter.SortBy, filter.SortDescending).ToPagedResultAsync(filter.Page, filter.PageSize);
    }

    /// <summary>
    /// Title and then Id break ties on StartDate, so repeated calls list events in the same order.
    /// </summary>
    private static IOrderedQueryable<Event> Chronological(IQueryable<Event> query) =>
        query.OrderBy(e => e.StartDate).ThenBy(e => e.Title).ThenBy(e => e.Id);

    private static IQueryable<Event> Sort(IQueryable<Event> query, string? sortBy, bool descending)
    {
        // Keys ignore case. A null or unknown key sorts by StartDate, and "department" and
        // "departmentname" both sort by the department's name.
        var sorted = sortBy?.ToLowerInvariant() switch
        {
            "title" => Order(query, e => e.Title, descending),
            "enddate" => Order(query, e => e.EndDate, descending),
            "type" => Order(query, e => e.Type, descending),
            "location" => Order(query, e => e.Location, descending),
            "department" or "departmentname" => Order(query, e => e.Department!.Name, descending),
            "createdat" => Order(query, e => e.CreatedAt, descending),
            _ => Order(query, e => e.StartDate, descending),
        };
        // These tie-breakers always ascend whatever the direction, and Id makes the order total so
        // pages neither repeat nor skip tied events.
        return sorted.ThenBy(e => e.StartDate).ThenBy(e => e.Id);
    }

    private static IOrderedQueryable<Event> Order<TKey>(IQueryable<Event> query, Expression<Func<Event, TKey>> key, bool descending) =>
        descending ? query.OrderByDescending(key) : query.OrderBy(key);
}
