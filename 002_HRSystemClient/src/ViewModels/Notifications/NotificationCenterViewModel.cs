/*
 * Shows toast notifications sent over the weak-reference messenger, moving each request onto the
 * UI thread before touching the collection. New toasts go in at index 0, so the collection runs
 * newest first and the oldest sits at the end. Each toast is handed a callback that, when invoked,
 * waits a fixed exit delay on a dispatcher timer and then removes that toast.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace HRSystem.Client.ViewModels.Notifications;

/// <summary>
/// Singleton: ordered stack of live toasts; subscribes to
/// <see cref="ShowToastMessage"/>. Keeps at most <see cref="MaxVisible"/> toasts,
/// dropping the oldest, and removes each toast after its exit animation.
/// </summary>
public partial class NotificationCenterViewModel : ObservableObject
{
    private const int MaxVisible = 5;

    public ObservableCollection<ToastItemViewModel> Toasts { get; } = [];

    public NotificationCenterViewModel()
    {
        WeakReferenceMessenger.Default.Register<ShowToastMessage>(this, (_, msg) => OnShow(msg));
    }

    private void OnShow(ShowToastMessage msg)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // With no running application there is no dispatcher, so the toast is added on the calling
        // thread; off the UI thread the call re-queues itself and returns.
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(() => OnShow(msg));
            return;
        }

        // Trims to one below the cap before inserting, so the count never exceeds MaxVisible; the
        // last index holds the oldest toast.
        while (Toasts.Count >= MaxVisible)
            Toasts.RemoveAt(Toasts.Count - 1);

        var item = new ToastItemViewModel(
            msg.Kind,
            msg.Title,
            msg.Message,
            msg.NavigateToPageKey,
            msg.Duration,
            RemoveAfterExit);
        Toasts.Insert(0, item);
    }

    private static readonly TimeSpan ExitAnimDuration = TimeSpan.FromMilliseconds(260);

    /// <summary>
    /// Passed to each toast as its exit callback; each call starts its own one-shot timer, stopped
    /// on the first tick.
    /// </summary>
    private void RemoveAfterExit(ToastItemViewModel toast)
    {
        var timer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = ExitAnimDuration,
        };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            Toasts.Remove(toast);
        };
        timer.Start();
    }
}
