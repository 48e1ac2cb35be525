/*
 * Creates backups, lists existing ones as strings, and restores from a backup folder path; every
 * call accepts an optional cancellation token.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

/// <summary>
/// Backup client facade.
/// </summary>
public interface IBackupClient
{
    Task<BackupResultDto> CreateBackupAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<string>> ListBackupsAsync(CancellationToken cancellationToken = default);
    Task<bool> RestoreAsync(string backupFolderPath, CancellationToken cancellationToken = default);
}
