/*
 * Lets an administrator create, list and restore database backups through IDatabaseBackupService.
 * Access rests on the role named by TenantProvisioningService.AdministratorRole rather than on
 * module or permission filters. Each action takes the request's CancellationToken and passes it
 * on, so the service can observe an aborted request.
 */
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Backups of the tenant's database, for its System Administrator: make one, list them, restore one.
/// </summary>
[Route("api/standalone/backups")]
[Authorize(Roles = TenantProvisioningService.AdministratorRole)]
public class BackupsController : ApiControllerBase
{
    private readonly IDatabaseBackupService _backups;

    public BackupsController(IDatabaseBackupService backups) => _backups = backups;

    [HttpPost]
    public async Task<ActionResult<BackupResultDto>> Create(CancellationToken cancellationToken) =>
        FromResult(await _backups.CreateBackupAsync(cancellationToken));

    [HttpGet]
    public async Task<ActionResult<IReadOnlyList<string>>> List(CancellationToken cancellationToken) =>
        Ok(await _backups.ListBackupsAsync(cancellationToken));

    [HttpPost("restore")]
    public async Task<ActionResult<bool>> Restore(RestoreBackupRequest request, CancellationToken cancellationToken) =>
        FromResult(await _backups.RestoreFromBackupAsync(request.BackupFolderPath, cancellationToken));
}

public record RestoreBackupRequest(string BackupFolderPath);
