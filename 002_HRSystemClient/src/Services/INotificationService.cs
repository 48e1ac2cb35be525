/*
 * Shows toast notifications with a title and message, optionally carrying a page key to navigate
 * to.
 */
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.Services;

/// <summary>
/// Emits toast notifications.
/// </summary>
public interface INotificationService
{
    /// <summary>
    /// Only Show takes the kind and an optional duration; the four typed helpers take neither and
    /// set the kind by their names.
    /// </summary>
    void Show(NotificationKind kind, string title, string message, PageKey? navigateToPageKey = null, TimeSpan? duration = null);
    void ShowSuccess(string title, string message, PageKey? navigateToPageKey = null);
    void ShowError(string title, string message, PageKey? navigateToPageKey = null);
    void ShowWarning(string title, string message, PageKey? navigateToPageKey = null);
    void ShowInfo(string title, string message, PageKey? navigateToPageKey = null);
}
