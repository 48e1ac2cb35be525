/*
 * Serves monthly timesheets under api/timesheets through ITimesheetService. Most actions forward
 * one call to FromResult. Generate and SendToPayroll instead wrap the returned count in a small
 * response record. SendToPayroll also turns an InvalidOperationException from the service into a
 * failure response instead of letting it propagate. The class needs a signed-in user and the
 * Timesheets module, and each action adds a Timesheets permission.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Monthly timesheets: list, detail, generation for a period, status changes, the period summary,
/// and the hand-over of approved timesheets to payroll.
/// </summary>
[Route("api/timesheets")]
[Authorize]
[RequireModule("Timesheets")]
public class TimesheetsController : ApiControllerBase
{
    /// <summary>
    /// Every action goes through this one service.
    /// </summary>
    private readonly ITimesheetService _timesheets;

    public TimesheetsController(ITimesheetService timesheets) => _timesheets = timesheets;

    [HttpGet]
    [RequirePermission("Timesheets", "View")]
    public async Task<ActionResult<PagedResult<TimesheetListDto>>> GetPaged([FromQuery] TimesheetFilterDto filter) =>
        FromResult(await _timesheets.GetPagedAsync(filter));

    [HttpGet("{id:guid}")]
    [RequirePermission("Timesheets", "View")]
    public async Task<ActionResult<TimesheetDto>> GetById(Guid id) => FromResult(await _timesheets.GetByIdAsync(id));

    /// <summary>
    /// Both period ends come from the query string and are passed on unchecked, so a start after
    /// the end reaches the service as given.
    /// </summary>
    [HttpPost("generate")]
    [RequirePermission("Timesheets", "Create")]
    public async Task<ActionResult<GenerateTimesheetsResponse>> Generate([FromQuery] DateOnly periodStart, [FromQuery] DateOnly periodEnd)
    {
        var result = await _timesheets.GenerateTimesheetsAsync(periodStart, periodEnd);
        // Success is wrapped as { GeneratedCount: n } rather than a bare number. A failure passes
        // the service's error, error list and code through.
        return result.IsSuccess ? Ok(new GenerateTimesheetsResponse(result.Data)) : Failure(result.Error, result.Errors, result.ErrorCode);
    }

    /// <summary>
    /// The route id overrides any Id in the body through the with expression.
    /// </summary>
    [HttpPut("{id:guid}/status")]
    [RequirePermission("Timesheets", "Update")]
    public async Task<ActionResult<TimesheetDto>> UpdateStatus(Guid id, UpdateTimesheetStatusDto dto) =>
        FromResult(await _timesheets.UpdateStatusAsync(dto with { Id = id }));

    /// <summary>
    /// The service throws InvalidOperationException to roll back its transaction when nothing
    /// approved is left to send or the payroll run fails; those are refusals (400), not faults.
    /// </summary>
    [HttpPost("send-to-payroll")]
    [RequirePermission("Timesheets", "Update")]
    public async Task<ActionResult<SendToPayrollResponse>> SendToPayroll(SendToPayrollDto dto)
    {
        // Declared before the try so the result stays in scope after the catch.
        Result<int> result;
        try
        {
            result = await _timesheets.SendToPayrollAsync(dto);
        }
        catch (InvalidOperationException ex)
        {
            // Only the exception's message reaches the client. Other exception types are not
            // caught here.
            return Failure(ex.Message);
        }
        // Same wrapping as Generate: a sent count becomes { SentCount: n }.
        return result.IsSuccess ? Ok(new SendToPayrollResponse(result.Data)) : Failure(result.Error, result.Errors, result.ErrorCode);
    }

    /// <summary>
    /// A read-only check for the same period inputs, needing only View.
    /// </summary>
    [HttpGet("send-to-payroll/eligibility")]
    [RequirePermission("Timesheets", "View")]
    public async Task<ActionResult<SendToPayrollEligibilityDto>> GetEligibility([FromQuery] DateOnly periodStart,
        [FromQuery] DateOnly periodEnd) =>
        FromResult(await _timesheets.GetSendToPayrollEligibilityAsync(periodStart, periodEnd));

    [HttpGet("summary")]
    [RequirePermission("Timesheets", "View")]
    public async Task<ActionResult<TimesheetSummaryDto>> GetSummary([FromQuery] DateOnly periodStart, [FromQuery] DateOnly periodEnd) =>
        FromResult(await _timesheets.GetSummaryAsync(periodStart, periodEnd));
}

/// <summary>
/// Response shape for Generate.
/// </summary>
public record GenerateTimesheetsResponse(int GeneratedCount);

/// <summary>
/// Response shape for SendToPayroll.
/// </summary>
public record SendToPayrollResponse(int SentCount);
