/*
 * Exposes three groups of tenant settings under api/settings: the company profile, security and
 * notifications. Each group has a GET and a PUT that forward to its own service. The class demands
 * a signed-in user and the Settings module. The updates and the security and notification reads
 * each add a Settings permission, while the general read adds none.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// General (company profile), security and notification settings.
/// </summary>
[Route("api/settings")]
[Authorize]
[RequireModule("Settings")]
public class SettingsController : ApiControllerBase
{
    /// <summary>
    /// Each service covers one settings group, and no action touches more than one of them.
    /// </summary>
    private readonly ICompanyProfileService _company;
    private readonly ISecuritySettingsService _security;
    private readonly INotificationSettingsService _notifications;

    public SettingsController(ICompanyProfileService company, ISecuritySettingsService security,
        INotificationSettingsService notifications)
    {
        _company = company;
        _security = security;
        _notifications = notifications;
    }

    /// <summary>
    /// No RequirePermission here. Any signed-in user whose tenant has the Settings module can read
    /// the company profile, unlike the other two reads.
    /// </summary>
    [HttpGet("general")]
    public async Task<ActionResult<CompanyProfileDto>> GetGeneral() => FromResult(await _company.GetCompanyProfileAsync());

    /// <summary>
    /// Answers with the updated profile, so a client has the saved values without another GET.
    /// </summary>
    [RequirePermission("Settings", "Update")]
    [HttpPut("general")]
    public async Task<ActionResult<CompanyProfileDto>> UpdateGeneral(UpdateCompanyProfileDto dto) =>
        FromResult(await _company.UpdateCompanyProfileAsync(dto));

    [RequirePermission("Settings", "View")]
    [HttpGet("security")]
    public async Task<ActionResult<SecuritySettingsDto>> GetSecurity() => FromResult(await _security.GetAsync());

    /// <summary>
    /// The security and notification updates follow the same pattern: a body DTO in, the saved
    /// settings DTO out.
    /// </summary>
    [RequirePermission("Settings", "Update")]
    [HttpPut("security")]
    public async Task<ActionResult<SecuritySettingsDto>> UpdateSecurity(UpdateSecuritySettingsDto dto) =>
        FromResult(await _security.UpdateAsync(dto));

    [RequirePermission("Settings", "View")]
    [HttpGet("notifications")]
    public async Task<ActionResult<NotificationSettingsDto>> GetNotifications() => FromResult(await _notifications.GetAsync());

    [RequirePermission("Settings", "Update")]
    [HttpPut("notifications")]
    public async Task<ActionResult<NotificationSettingsDto>> UpdateNotifications(UpdateNotificationSettingsDto dto) =>
        FromResult(await _notifications.UpdateAsync(dto));
}
