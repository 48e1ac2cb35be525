/*
 * Maps offboarding routes onto IOffboardingService. The module check sits on the class and each
 * action adds its own permission check. A run is created through start, looked up by employee,
 * advanced one task at a time and then closed. Route and body values are forwarded unchanged, and
 * results go back through FromResult.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs.Offboarding;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Offboarding checklist templates, and a leaving employee's run of one with its tasks.
/// </summary>
[Route("api/offboarding")]
[Authorize]
[RequireModule("Offboarding")]
public class OffboardingController : ApiControllerBase
{
    /// <summary>
    /// Injected service; the controller itself only routes requests and applies the access
    /// attributes.
    /// </summary>
    private readonly IOffboardingService _offboarding;

    public OffboardingController(IOffboardingService offboarding) => _offboarding = offboarding;

    [HttpGet("templates")]
    [RequirePermission("Offboarding", "View")]
    public async Task<ActionResult<List<OffboardingTemplateDto>>> GetTemplates() => FromResult(await _offboarding.GetTemplatesAsync());

    [HttpGet("templates/{id:guid}")]
    [RequirePermission("Offboarding", "View")]
    public async Task<ActionResult<OffboardingTemplateDto>> GetTemplate(Guid id) => FromResult(await _offboarding.GetTemplateAsync(id));

    [HttpPost("templates")]
    [RequirePermission("Offboarding", "Create")]
    public async Task<ActionResult<OffboardingTemplateDto>> CreateTemplate(CreateOffboardingTemplateDto dto) =>
        FromResult(await _offboarding.CreateTemplateAsync(dto));

    /// <summary>
    /// The id comes from the route and the changes from the body; both are handed to the service as
    /// separate arguments rather than merged.
    /// </summary>
    [HttpPut("templates/{id:guid}")]
    [RequirePermission("Offboarding", "Update")]
    public async Task<ActionResult<OffboardingTemplateDto>> UpdateTemplate(Guid id, UpdateOffboardingTemplateDto dto) =>
        FromResult(await _offboarding.UpdateTemplateAsync(id, dto));

    [HttpDelete("templates/{id:guid}")]
    [RequirePermission("Offboarding", "Delete")]
    public async Task<ActionResult<bool>> DeleteTemplate(Guid id) => FromResult(await _offboarding.DeleteTemplateAsync(id));

    /// <summary>
    /// Starting a run needs the Create permission, the same permission as creating a template.
    /// </summary>
    [HttpPost("start")]
    [RequirePermission("Offboarding", "Create")]
    public async Task<ActionResult<OffboardingInstanceDto>> Start(StartOffboardingDto dto) =>
        FromResult(await _offboarding.StartOffboardingAsync(dto));

    /// <summary>
    /// A run is looked up by employee id, not by its own id; the by-employee prefix keeps this
    /// route apart from templates/{id}.
    /// </summary>
    [HttpGet("by-employee/{employeeId:guid}")]
    [RequirePermission("Offboarding", "View")]
    public async Task<ActionResult<OffboardingInstanceDto>> GetByEmployee(Guid employeeId) =>
        FromResult(await _offboarding.GetInstanceByEmployeeAsync(employeeId));

    /// <summary>
    /// The run id comes from the route and the task id from the body, and the caller's user id is
    /// passed as the third argument.
    /// </summary>
    [HttpPost("instances/{id:guid}/tasks/complete")]
    [RequirePermission("Offboarding", "Update")]
    public async Task<ActionResult<OffboardingInstanceDto>> CompleteTask(Guid id, CompleteOffboardingTaskDto dto) =>
        FromResult(await _offboarding.CompleteTaskAsync(id, dto.TaskId, CurrentUserId));

    /// <summary>
    /// Closing a run is a separate call from completing its tasks, and it needs the Update
    /// permission.
    /// </summary>
    [HttpPost("instances/{id:guid}/complete")]
    [RequirePermission("Offboarding", "Update")]
    public async Task<ActionResult<bool>> MarkComplete(Guid id) => FromResult(await _offboarding.MarkInstanceCompleteAsync(id));
}
