/*
 * Starts a backup, lists the existing backups and restores one, each as a single call through the
 * shared API client.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

/// <summary>
/// The standalone installation's backups (api/standalone/backups).
/// </summary>
public class BackupClient : IBackupClient
{
    private readonly IApiClient _apiClient;

    public BackupClient(IApiClient apiClient) => _apiClient = apiClient;

    public Task<BackupResultDto> CreateBackupAsync(CancellationToken cancellationToken = default) =>
        _apiClient.PostAsync<BackupResultDto>("api/standalone/backups");

    /// <summary>
    /// A null answer becomes an empty list, so callers never get null from this method.
    /// </summary>
    public async Task<IReadOnlyList<string>> ListBackupsAsync(CancellationToken cancellationToken = default) =>
        await _apiClient.GetAsync<List<string>?>("api/standalone/backups") ?? new List<string>();

    /// <summary>
    /// The folder path is sent in an object whose only property is backupFolderPath.
    /// </summary>
    public Task<bool> RestoreAsync(string backupFolderPath, CancellationToken cancellationToken = default) =>
        _apiClient.PostAsync<bool>("api/standalone/backups/restore", new { backupFolderPath });
}
