/*
 * Routes office location requests to IOfficeLocationService behind the Attendance module check.
 * Reads need View, and writes need Create, Update or Delete. Locations can be read as a paged,
 * searchable list, as an unpaged list of active ones, or one at a time by id.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Office locations (coordinates and radius in metres) that mobile check-in and check-out are
/// validated against.
/// </summary>
[Route("api/office-locations")]
[Authorize]
[RequireModule("Attendance")]
public class OfficeLocationsController : ApiControllerBase
{
    private readonly IOfficeLocationService _locations;

    public OfficeLocationsController(IOfficeLocationService locations) => _locations = locations;

    /// <summary>
    /// Paging defaults to page 1 with 20 rows. Values pass to the service as given, with no
    /// clamping here, and a missing searchTerm stays null.
    /// </summary>
    [HttpGet]
    [RequirePermission("Attendance", "View")]
    public async Task<ActionResult<PagedResult<OfficeLocationDto>>> GetPaged([FromQuery] int page = 1,
        [FromQuery] int pageSize = 20, [FromQuery] string? searchTerm = null) =>
        FromResult(await _locations.GetPagedAsync(page, pageSize, searchTerm));

    /// <summary>
    /// The literal "active" segment cannot clash with the {id:guid} route below, since it is not a
    /// guid.
    /// </summary>
    [HttpGet("active")]
    [RequirePermission("Attendance", "View")]
    public async Task<ActionResult<List<OfficeLocationDto>>> GetActive() => FromResult(await _locations.GetActiveAsync());

    [HttpGet("{id:guid}")]
    [RequirePermission("Attendance", "View")]
    public async Task<ActionResult<OfficeLocationDto>> GetById(Guid id) => FromResult(await _locations.GetByIdAsync(id));

    [HttpPost]
    [RequirePermission("Attendance", "Create")]
    public async Task<ActionResult<OfficeLocationDto>> Create(CreateOfficeLocationDto dto) =>
        FromResult(await _locations.CreateAsync(dto));

    /// <summary>
    /// The with-expression builds a copy of the body record with Id taken from the route, so any Id
    /// sent in the body is replaced.
    /// </summary>
    [HttpPut("{id:guid}")]
    [RequirePermission("Attendance", "Update")]
    public async Task<ActionResult<OfficeLocationDto>> Update(Guid id, UpdateOfficeLocationDto dto) =>
        FromResult(await _locations.UpdateAsync(dto with { Id = id }));

    [HttpDelete("{id:guid}")]
    [RequirePermission("Attendance", "Delete")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _locations.DeleteAsync(id));
}
