/*
 * Declares event operations returning Result-wrapped DTOs: EventListDto lists for range, upcoming,
 * department and paged reads, and the full EventDto for single reads and writes.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Service interface for Event operations
/// </summary>
public interface IEventService
{
    Task<Result<EventDto?>> GetByIdAsync(Guid id);
    Task<Result<PagedResult<EventListDto>>> GetPagedAsync(EventFilterDto filter);
    Task<Result<List<EventListDto>>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, Guid? departmentId = null);
    Task<Result<List<EventListDto>>> GetUpcomingAsync(int count = 10);
    Task<Result<List<EventListDto>>> GetByDepartmentAsync(Guid departmentId);
    /// <summary>
    /// The creating user's id is optional and defaults to null when not supplied.
    /// </summary>
    Task<Result<EventDto>> CreateAsync(CreateEventDto dto, Guid? createdByUserId = null);
    Task<Result<EventDto>> UpdateAsync(UpdateEventDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
}
