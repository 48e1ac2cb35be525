/*
 * Loads the company's notification settings, exposes the channel, reminder and quiet-hours fields
 * for binding, and writes them back. LoadAsync and SaveAsync both hand the server's DTO to Apply,
 * which stores it in _loaded and copies the editable fields. SaveAsync resends the SMS key, SMS
 * region and event triggers from _loaded, so values this tab does not show go back as they were
 * loaded. Nothing is saved until a DTO has been loaded and the current user holds the
 * Settings/Update permission.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>The notification settings tab: which channels the company uses and when reminders go out.</summary>
public partial class NotificationSettingsTabViewModel : ObservableObject
{
    private readonly ISettingsService _settingsService;
    private readonly INotificationService _notifications;
    private readonly ISessionManager _sessionManager;
    /// <summary>
    /// The last DTO the server returned; it is the source of the fields this tab does not edit.
    /// </summary>
    private NotificationSettingsDto? _loaded;

    public NotificationSettingsTabViewModel(
        ISettingsService settingsService,
        INotificationService notifications,
        AppConfiguration configuration,
        ISessionManager sessionManager)
    {
        _settingsService = settingsService;
        _notifications = notifications;
        _sessionManager = sessionManager;
    }

    [ObservableProperty] private bool _emailEnabled;
    [ObservableProperty] private bool _smsEnabled;
    [ObservableProperty] private bool _inAppEnabled;
    [ObservableProperty] private string _reminderFrequency = string.Empty;
    [ObservableProperty] private string? _quietHoursFrom;
    [ObservableProperty] private string? _quietHoursTo;

    /// <summary>
    /// Re-evaluated against the session's current user on every read, and SaveAsync checks it as
    /// well, so hiding the button is not the only guard.
    /// </summary>
    public bool CanEdit => PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Settings", "Update");

    public async Task LoadAsync() => Apply(await _settingsService.GetNotificationSettingsAsync());

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (_loaded is null || !CanEdit) return;
        try
        {
            var saved = await _settingsService.UpdateNotificationSettingsAsync(new UpdateNotificationSettingsDto(
                EmailEnabled, SmsEnabled, _loaded.SmsApiKey, _loaded.SmsRegion, InAppEnabled, ReminderFrequency,
                QuietHoursFrom, QuietHoursTo, _loaded.EventTriggers));
            // The saved DTO replaces _loaded, so the next save starts from the server's stored
            // values.
            Apply(saved);
            _notifications.ShowSuccess(Res("Btn_SaveChanges"), Res("Settings_Saved"));
        }
        catch (ApiException)
        {
        }
    }

    private void Apply(NotificationSettingsDto? dto)
    {
        // A null DTO leaves _loaded and all fields unchanged, and a later save still uses the
        // older values.
        if (dto is null) return;
        _loaded = dto;
        EmailEnabled = dto.EmailEnabled;
        SmsEnabled = dto.SmsEnabled;
        InAppEnabled = dto.InAppEnabled;
        ReminderFrequency = dto.ReminderFrequency;
        QuietHoursFrom = dto.QuietHoursFrom;
        QuietHoursTo = dto.QuietHoursTo;
    }

    private static string Res(string key) => System.Windows.Application.Current?.Resources[key] as string ?? key;
}
