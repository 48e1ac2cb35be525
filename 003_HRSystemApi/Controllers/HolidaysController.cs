/*
 * Serves holidays under api/holidays by forwarding each request to IHolidayService and returning
 * its result through FromResult. Reads carry the Holidays View permission; creating and copying
 * carry Create, editing carries Update and removal carries Delete.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Public holidays: by year, by date range, upcoming, whether a date is one, create, update,
/// delete, and copying a year's recurring holidays to another year.
/// </summary>
[Route("api/holidays")]
[Authorize]
[RequireModule("Holidays")]
public class HolidaysController : ApiControllerBase
{
    private readonly IHolidayService _holidays;

    public HolidaysController(IHolidayService holidays) => _holidays = holidays;

    /// <summary>
    /// Without a year query value the current UTC year is used, so just after midnight on 1 January
    /// in zones ahead of UTC, the default is still the previous year.
    /// </summary>
    [HttpGet]
    [RequirePermission("Holidays", "View")]
    public async Task<ActionResult<List<HolidayDto>>> GetByYear([FromQuery] int? year) =>
        FromResult(await _holidays.GetByYearAsync(year ?? DateTime.UtcNow.Year));

    [HttpGet("range")]
    [RequirePermission("Holidays", "View")]
    public async Task<ActionResult<List<HolidayDto>>> GetByDateRange([FromQuery] DateOnly startDate, [FromQuery] DateOnly endDate) =>
        FromResult(await _holidays.GetByDateRangeAsync(startDate, endDate));

    /// <summary>
    /// Count defaults to 5 when omitted and is passed through unchanged otherwise.
    /// </summary>
    [HttpGet("upcoming")]
    [RequirePermission("Holidays", "View")]
    public async Task<ActionResult<List<HolidayDto>>> GetUpcoming([FromQuery] int count = 5) =>
        FromResult(await _holidays.GetUpcomingAsync(count));

    /// <summary>
    /// The date comes from the query string, and the answer is a bare boolean.
    /// </summary>
    [HttpGet("is-holiday")]
    [RequirePermission("Holidays", "View")]
    public async Task<ActionResult<bool>> IsHoliday([FromQuery] DateOnly date) => FromResult(await _holidays.IsHolidayAsync(date));

    [HttpGet("{id:guid}")]
    [RequirePermission("Holidays", "View")]
    public async Task<ActionResult<HolidayDto?>> GetById(Guid id) => FromResult(await _holidays.GetByIdAsync(id));

    [HttpPost]
    [RequirePermission("Holidays", "Create")]
    public async Task<ActionResult<HolidayDto>> Create(CreateHolidayDto dto) => FromResult(await _holidays.CreateAsync(dto));

    /// <summary>
    /// Both years come from the body, and the response is the list the service returns.
    /// </summary>
    [HttpPost("copy")]
    [RequirePermission("Holidays", "Create")]
    public async Task<ActionResult<List<HolidayDto>>> CopyToYear(CopyHolidaysRequest request) =>
        FromResult(await _holidays.CopyToYearAsync(request.SourceYear, request.TargetYear));

    /// <summary>
    /// The route id replaces any Id in the body through a record copy.
    /// </summary>
    [HttpPut("{id:guid}")]
    [RequirePermission("Holidays", "Update")]
    public async Task<ActionResult<HolidayDto>> Update(Guid id, UpdateHolidayDto dto) =>
        FromResult(await _holidays.UpdateAsync(dto with { Id = id }));

    [HttpDelete("{id:guid}")]
    [RequirePermission("Holidays", "Delete")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _holidays.DeleteAsync(id));
}

/// <summary>
/// Body for the copy action: the year to read from and the year to write into.
/// </summary>
public record CopyHolidaysRequest(int SourceYear, int TargetYear);
