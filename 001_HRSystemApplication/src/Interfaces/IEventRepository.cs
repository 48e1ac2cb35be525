/*
 * Declares event queries over the generic repository: date ranges optionally narrowed to a
 * department, upcoming events, and lookups by type, department or paged filter.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Repository interface for Event operations
/// </summary>
public interface IEventRepository : IRepository<Event>
{
    Task<List<Event>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, Guid? departmentId = null);
    /// <summary>
    /// Upcoming defaults to 10 events when no count is given.
    /// </summary>
    Task<List<Event>> GetUpcomingAsync(int count = 10);
    Task<List<Event>> GetByTypeAsync(EventType type);
    Task<List<Event>> GetByDepartmentAsync(Guid departmentId);
    Task<PagedResult<Event>> GetPagedAsync(EventFilterDto filter);
}
