/*
 * Serves company events under api/Events: each action forwards its query, route or body values to
 * IEventService and returns the result through FromResult. Reads carry the Events View permission
 * and writes carry Create, Update or Delete, under the Events module.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Company events: upcoming, by date range, by department, paged, create (by the signed-in
/// user), update, delete.
/// </summary>
[Route("api/Events")]
[Authorize]
[RequireModule("Events")]
public class EventsController : ApiControllerBase
{
    private readonly IEventService _events;

    public EventsController(IEventService events) => _events = events;

    [HttpGet]
    [RequirePermission("Events", "View")]
    public async Task<ActionResult<PagedResult<EventListDto>>> GetPaged([FromQuery] EventFilterDto filter) =>
        FromResult(await _events.GetPagedAsync(filter));

    /// <summary>
    /// When the count query parameter is absent, the service is asked for 10 events; any supplied
    /// value, including zero or a negative number, is passed through unchanged.
    /// </summary>
    [HttpGet("upcoming")]
    [RequirePermission("Events", "View")]
    public async Task<ActionResult<List<EventListDto>>> GetUpcoming([FromQuery] int count = 10) =>
        FromResult(await _events.GetUpcomingAsync(count));

    /// <summary>
    /// Both dates come from the query string, while departmentId is optional and a missing one
    /// reaches the service as null.
    /// </summary>
    [HttpGet("range")]
    [RequirePermission("Events", "View")]
    public async Task<ActionResult<List<EventListDto>>> GetByDateRange([FromQuery] DateTime startDate, [FromQuery] DateTime endDate,
        [FromQuery] Guid? departmentId) =>
        FromResult(await _events.GetByDateRangeAsync(startDate, endDate, departmentId));

    [HttpGet("by-department/{departmentId:guid}")]
    [RequirePermission("Events", "View")]
    public async Task<ActionResult<List<EventListDto>>> GetByDepartment(Guid departmentId) =>
        FromResult(await _events.GetByDepartmentAsync(departmentId));

    [HttpGet("{id:guid}")]
    [RequirePermission("Events", "View")]
    public async Task<ActionResult<EventDto?>> GetById(Guid id) => FromResult(await _events.GetByIdAsync(id));

    /// <summary>
    /// The creator is taken from the signed-in user through CurrentUserId, not from the request
    /// body.
    /// </summary>
    [HttpPost]
    [RequirePermission("Events", "Create")]
    public async Task<ActionResult<EventDto>> Create(CreateEventDto dto) => FromResult(await _events.CreateAsync(dto, CurrentUserId));

    /// <summary>
    /// The route id overwrites any Id in the body through a record copy before the update.
    /// </summary>
    [HttpPut("{id:guid}")]
    [RequirePermission("Events", "Update")]
    public async Task<ActionResult<EventDto>> Update(Guid id, UpdateEventDto dto) =>
        FromResult(await _events.UpdateAsync(dto with { Id = id }));

    [HttpDelete("{id:guid}")]
    [RequirePermission("Events", "Delete")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _events.DeleteAsync(id));
}
