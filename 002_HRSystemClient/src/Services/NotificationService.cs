using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.Common.Localization;
using HRSystem.Client.ViewModels;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.Services;

/// <summary>
/// Messenger-backed <see cref="INotificationService"/>. Sends a
/// <see cref="ShowToastMessage"/> on the default messenger.
///
/// The <paramref name="title"/> and <paramref name="message"/> strings are
/// run through <see cref="BackendMessageLocalizer"/> using the current
/// <see cref="LocalizationManager.CurrentCulture"/> before the message is
/// sent.
/// </summary>
public sealed class NotificationService : INotificationService
{
    // Default visibility durations: short for info/success, longer for
    // error/warning. Callers can pass an explicit duration to override.
    private static readonly TimeSpan InfoDuration    = TimeSpan.FromSeconds(4);
    private static readonly TimeSpan SuccessDuration = TimeSpan.FromSeconds(4);
    private static readonly TimeSpan WarningDuration = TimeSpan.FromSeconds(6);
    private static readonly TimeSpan ErrorDuration   = TimeSpan.FromSeconds(8);

    public void Show(
        NotificationKind kind,
        string title,
        string message,
        PageKey? navigateToPageKey = null,
        TimeSpan? duration = null)
    {
        // The culture is read at call time, so a toast already showing keeps its language after a
        // switch.
        var culture = LocalizationManager.CurrentCulture;
        // The title and message use separate translation routines.
        var localizedTitle = BackendMessageLocalizer.TranslateTitle(title, culture);
        var localizedMessage = BackendMessageLocalizer.Translate(message, culture);
        // An explicit duration wins. Otherwise: 4 s for info or success, 6 s for warning, 8 s for
        // error.
        var effectiveDuration = duration ?? DefaultDurationFor(kind);
        // If no recipient is registered for ShowToastMessage, nothing is shown and no error is
        // raised. The weak messenger does not keep recipients alive.
        WeakReferenceMessenger.Default.Send(
            new ShowToastMessage(kind, localizedTitle, localizedMessage, navigateToPageKey, effectiveDuration));
    }

    /// <summary>
    /// These wrappers never pass a duration, so they always use the default for their kind.
    /// </summary>
    public void ShowSuccess(string title, string message, PageKey? navigateToPageKey = null)
        => Show(NotificationKind.Success, title, message, navigateToPageKey);

    public void ShowError(string title, string message, PageKey? navigateToPageKey = null)
        => Show(NotificationKind.Error, title, message, navigateToPageKey);

    public void ShowWarning(string title, string message, PageKey? navigateToPageKey = null)
        => Show(NotificationKind.Warning, title, message, navigateToPageKey);

    public void ShowInfo(string title, string message, PageKey? navigateToPageKey = null)
        => Show(NotificationKind.Info, title, message, navigateToPageKey);

    /// <summary>
    /// Any kind not listed, including values added later, gets the info duration.
    /// </summary>
    private static TimeSpan DefaultDurationFor(NotificationKind kind) => kind switch
    {
        NotificationKind.Error   => ErrorDuration,
        NotificationKind.Warning => WarningDuration,
        NotificationKind.Success => SuccessDuration,
        _                        => InfoDuration,
    };
}
