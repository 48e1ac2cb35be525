using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Creates and restores database backups (settings / admin operations).
/// </summary>
public interface IDatabaseBackupService
{
    /// <summary>
    /// Creates a new timestamped backup folder under the configured backup directory.
    /// </summary>
    Task<Result<BackupResultDto>> CreateBackupAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Restores all user tables from a backup folder previously created by <see cref="CreateBackupAsync"/>.
    /// </summary>
    Task<Result<bool>> RestoreFromBackupAsync(string backupFolderPath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists backup folder names, newest first.
    /// </summary>
    Task<IReadOnlyList<string>> ListBackupsAsync(CancellationToken cancellationToken = default);
}
