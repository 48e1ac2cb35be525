/*
 * Maps onboarding routes onto IOnboardingService in the same shape as offboarding: template
 * upkeep, then a per-employee run that is started, advanced one task at a time and closed. The
 * difference is in start: the body is the StartOnboardingRequest record declared below, and it is
 * unpacked into two arguments rather than passed as a dto. Every action is guarded by the
 * Onboarding module check and its own permission.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs.Onboarding;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Onboarding checklist templates, and a new hire's run of one with its tasks.
/// </summary>
[Route("api/onboarding")]
[Authorize]
[RequireModule("Onboarding")]
public class OnboardingController : ApiControllerBase
{
    /// <summary>
    /// Injected service; the controller holds no other state.
    /// </summary>
    private readonly IOnboardingService _onboarding;

    public OnboardingController(IOnboardingService onboarding) => _onboarding = onboarding;

    [HttpGet("templates")]
    [RequirePermission("Onboarding", "View")]
    public async Task<ActionResult<List<OnboardingTemplateDto>>> GetTemplates() => FromResult(await _onboarding.GetTemplatesAsync());

    [HttpGet("templates/{id:guid}")]
    [RequirePermission("Onboarding", "View")]
    public async Task<ActionResult<OnboardingTemplateDto>> GetTemplate(Guid id) => FromResult(await _onboarding.GetTemplateAsync(id));

    [HttpPost("templates")]
    [RequirePermission("Onboarding", "Create")]
    public async Task<ActionResult<OnboardingTemplateDto>> CreateTemplate(CreateOnboardingTemplateDto dto) =>
        FromResult(await _onboarding.CreateTemplateAsync(dto));

    /// <summary>
    /// The id comes from the route and the changes from the body; both are passed to the service
    /// separately.
    /// </summary>
    [HttpPut("templates/{id:guid}")]
    [RequirePermission("Onboarding", "Update")]
    public async Task<ActionResult<OnboardingTemplateDto>> UpdateTemplate(Guid id, UpdateOnboardingTemplateDto dto) =>
        FromResult(await _onboarding.UpdateTemplateAsync(id, dto));

    [HttpDelete("templates/{id:guid}")]
    [RequirePermission("Onboarding", "Delete")]
    public async Task<ActionResult<bool>> DeleteTemplate(Guid id) => FromResult(await _onboarding.DeleteTemplateAsync(id));

    /// <summary>
    /// EmployeeId and TemplateId are unpacked from the body. TemplateId is nullable, so a body that
    /// omits it passes null to the service.
    /// </summary>
    [HttpPost("start")]
    [RequirePermission("Onboarding", "Create")]
    public async Task<ActionResult<OnboardingInstanceDto>> Start(StartOnboardingRequest request) =>
        FromResult(await _onboarding.StartOnboardingAsync(request.EmployeeId, request.TemplateId));

    /// <summary>
    /// A run is looked up by employee id, not by run id.
    /// </summary>
    [HttpGet("by-employee/{employeeId:guid}")]
    [RequirePermission("Onboarding", "View")]
    public async Task<ActionResult<OnboardingInstanceDto>> GetByEmployee(Guid employeeId) =>
        FromResult(await _onboarding.GetInstanceByEmployeeAsync(employeeId));

    /// <summary>
    /// The run id comes from the route and the task id from the body, and the caller's user id is
    /// passed along as the third argument.
    /// </summary>
    [HttpPost("instances/{id:guid}/tasks/complete")]
    [RequirePermission("Onboarding", "Update")]
    public async Task<ActionResult<OnboardingInstanceDto>> CompleteTask(Guid id, CompleteOnboardingTaskDto dto) =>
        FromResult(await _onboarding.CompleteTaskAsync(id, dto.TaskId, CurrentUserId));

    /// <summary>
    /// Closing a run is its own call, apart from completing individual tasks.
    /// </summary>
    [HttpPost("instances/{id:guid}/complete")]
    [RequirePermission("Onboarding", "Update")]
    public async Task<ActionResult<bool>> MarkComplete(Guid id) => FromResult(await _onboarding.MarkInstanceCompleteAsync(id));
}

/// <summary>
/// Body of the start endpoint. The employee id is required, while the template id may be omitted or
/// sent as null.
/// </summary>
public record StartOnboardingRequest(Guid EmployeeId, Guid? TemplateId);
