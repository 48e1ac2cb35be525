/*
 * Event calls: upcoming events with a count of 10 by default, events in a date range optionally
 * for one department, and read, create, update and delete.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public interface IEventService
{
    Task<List<EventListDto>?> GetUpcomingAsync(int count = 10);
    Task<List<EventListDto>?> GetByDateRangeAsync(DateTime startDate, DateTime endDate, Guid? departmentId = null);
    Task<EventDto?> GetByIdAsync(Guid eventId);
    Task CreateAsync(CreateEventDto dto);
    Task UpdateAsync(UpdateEventDto dto);
    Task<bool> DeleteAsync(Guid eventId);
}
