/*
 * Serves read-only audit log queries; the class-level RequirePermission makes every action need
 * AuditLogs View. Paged queries go through IAuditLogQueryService after paging is checked here. The
 * user list is read straight from IAuditLogRepository and projected into DTOs in the controller.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// The audit log, newest first, filtered by text, module, date range and user; and the users who
/// appear in it.
/// </summary>
[Route("api/audit-logs")]
[Authorize]
[RequireModule("AuditLogs")]
[RequirePermission("AuditLogs", "View")]
public class AuditLogsController : ApiControllerBase
{
    private readonly IAuditLogQueryService _auditLogs;
    private readonly IAuditLogRepository _repository;

    public AuditLogsController(IAuditLogQueryService auditLogs, IAuditLogRepository repository)
    {
        _auditLogs = auditLogs;
        _repository = repository;
    }

    [HttpGet]
    public async Task<ActionResult<PagedResult<AuditLogDto>>> Get([FromQuery] AuditLogQueryRequest request)
    {
        // Rejects bad paging before querying. Page 0 or PageSize 250 fails, while Page 1 with
        // PageSize 200 passes.
        if (request.Page < 1 || request.PageSize is < 1 or > 200)
            return Failure("Page must be at least 1 and the page size between 1 and 200.");
        return FromResult(await _auditLogs.GetAsync(request));
    }

    [HttpGet("users")]
    public async Task<ActionResult<List<AuditLogUserDto>>> GetUsers() =>
        Ok((await _repository.GetDistinctUsersAsync()).Select(u => new AuditLogUserDto(u.UserId, u.UserName)).ToList());
}
