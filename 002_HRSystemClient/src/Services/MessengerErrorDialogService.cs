using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.Services;

/// <summary>
/// <see cref="IErrorDialogService"/> that forwards error messages to the
/// toast notification pipeline.
/// </summary>
public sealed class MessengerErrorDialogService : IErrorDialogService
{
    private readonly INotificationService _notifications;

    public MessengerErrorDialogService(INotificationService notifications)
    {
        _notifications = notifications;
    }

    public void ShowError(string title, string message)
    {
        // No page key is passed, so these error toasts never link to a page.
        _notifications.ShowError(title, message);
    }
}
