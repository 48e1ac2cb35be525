/*
 * Backs the security settings tab: it loads the password policy, changes the user's own password,
 * and lists, creates and restores backups. LoadAsync fetches the settings first and then the
 * backup folders, but the folders only when CanManageBackups holds; the backup commands check that
 * condition again themselves. ChangePasswordAsync validates the inputs locally before calling the
 * server. Password changes, backups and restores share one IsBusy flag.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>
/// The security settings tab: the company's password policy, changing one's own password, and in
/// standalone mode the database backups.
/// </summary>
public partial class SecuritySettingsTabViewModel : ObservableObject
{
    private readonly ISettingsService _settingsService;
    private readonly INotificationService _notifications;
    private readonly ISessionManager _sessionManager;
    private readonly AppConfiguration _configuration;
    private readonly IBackupClient _backupClient;

    public SecuritySettingsTabViewModel(
        ISettingsService settingsService,
        INotificationService notifications,
        ISessionManager sessionManager,
        AppConfiguration configuration,
        IBackupClient backupClient,
        IStandaloneSetupClient setupClient)
    {
        _settingsService = settingsService;
        _notifications = notifications;
        _sessionManager = sessionManager;
        _configuration = configuration;
        _backupClient = backupClient;
    }

    [ObservableProperty] private SecuritySettingsDto? _settings;
    [ObservableProperty] private string _currentPassword = string.Empty;
    [ObservableProperty] private string _newPassword = string.Empty;
    [ObservableProperty] private string _confirmNewPassword = string.Empty;
    [ObservableProperty] private string _passwordError = string.Empty;
    [ObservableProperty] private bool _isBusy;

    public ObservableCollection<string> Backups { get; } = [];

    /// <summary>Backups are made on the machine running the local API, so only a standalone administrator sees them.</summary>
    public bool CanManageBackups => _configuration.IsStandalone && PermissionHelper.IsSystemAdmin(_sessionManager.CurrentUser);

    public async Task LoadAsync()
    {
        Settings = await _settingsService.GetSecuritySettingsAsync();
        // When backups are not manageable, the Backups collection is left as it was rather than
        // cleared.
        if (!CanManageBackups)
            return;
        // Clearing before refilling keeps a reload after a new backup from listing folders twice.
        Backups.Clear();
        foreach (var folder in await _backupClient.ListBackupsAsync())
            Backups.Add(folder);
    }

    [RelayCommand]
    private async Task ChangePasswordAsync()
    {
        PasswordError = string.Empty;
        // An empty confirmation is not checked here but fails the mismatch check next; for example
        // new "abc" with confirm "" gives the mismatch error.
        if (string.IsNullOrEmpty(CurrentPassword) || string.IsNullOrEmpty(NewPassword))
        {
            PasswordError = Res("Login_ErrPasswordRequired");
            return;
        }
        // An ordinal comparison, so case and trailing spaces count as differences.
        if (NewPassword != ConfirmNewPassword)
        {
            PasswordError = Res("Forgot_ErrPasswordMismatch");
            return;
        }

        IsBusy = true;
        try
        {
            await _settingsService.ChangeMyPasswordAsync(new ChangeMyPasswordDto(CurrentPassword, NewPassword, ConfirmNewPassword));
            // The fields are cleared only on success. On ApiException the server's message goes to
            // PasswordError and the typed values stay.
            CurrentPassword = string.Empty;
            NewPassword = string.Empty;
            ConfirmNewPassword = string.Empty;
            _notifications.ShowSuccess(Res("Settings_PasswordChangedTitle"), Res("Settings_PasswordChanged"));
        }
        catch (ApiException ex)
        {
            PasswordError = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task CreateBackupAsync()
    {
        if (!CanManageBackups) return;
        IsBusy = true;
        try
        {
            var result = await _backupClient.CreateBackupAsync();
            if (result.Success)
            {
                // The success message shows the new folder, and the reload then adds that folder
                // to Backups.
                _notifications.ShowSuccess(Res("Settings_BackupTitle"), result.BackupFolder ?? string.Empty);
                await LoadAsync();
            }
            else
            {
                // A failure arrives as a result and not as an exception; with no message, the
                // generic request-failed text is shown.
                _notifications.ShowError(Res("Settings_BackupTitle"), result.ErrorMessage ?? Res("Err_RequestFailed"));
            }
        }
        catch (ApiException)
        {
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task RestoreBackupAsync(string? backupFolder)
    {
        // A blank folder or missing rights ends the command before IsBusy is set.
        if (!CanManageBackups || string.IsNullOrWhiteSpace(backupFolder)) return;
        IsBusy = true;
        try
        {
            // A false result shows no message at all.
            if (await _backupClient.RestoreAsync(backupFolder))
                _notifications.ShowSuccess(Res("Settings_BackupTitle"), Res("Settings_BackupRestored"));
        }
        catch (ApiException)
        {
        }
        finally
        {
            IsBusy = false;
        }
    }

    private static string Res(string key) => System.Windows.Application.Current?.Resources[key] as string ?? key;
}
