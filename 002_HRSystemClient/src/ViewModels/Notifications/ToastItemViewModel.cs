/*
 * Represents one toast that dismisses itself when its DispatcherTimer ticks, and its timer can be
 * paused and resumed. Activating it sends a navigation message if it carries a page key. All
 * dismissal paths go through BeginDismiss, which acts once and passes the toast to the onDismiss
 * callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using System;
using System.Windows.Threading;

namespace HRSystem.Client.ViewModels.Notifications;

public partial class ToastItemViewModel : ObservableObject
{
    /// <summary>
    /// A new Guid is generated for every instance.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();

    public NotificationKind Kind { get; }
    public string Title { get; }
    public string Message { get; }
    public PageKey? NavigateToPageKey { get; }
    public bool IsClickable => NavigateToPageKey != null;

    private readonly Action<ToastItemViewModel> _onDismiss;
    private readonly DispatcherTimer _timer;

    [ObservableProperty]
    private bool _isClosing;

    public ToastItemViewModel(NotificationKind kind, string title, string message,
        PageKey? navigateToPageKey, TimeSpan duration, Action<ToastItemViewModel> onDismiss)
    {
        Kind = kind;
        Title = title;
        Message = message;
        NavigateToPageKey = navigateToPageKey;
        _onDismiss = onDismiss;

        // The countdown begins at construction, and ticks arrive through the dispatcher of the
        // creating thread.
        _timer = new DispatcherTimer { Interval = duration };
        _timer.Tick += (_, _) => BeginDismiss();
        _timer.Start();
    }

    [RelayCommand]
    private void PauseAutoDismiss() => _timer.Stop();

    [RelayCommand]
    private void ResumeAutoDismiss()
    {
        // A toast that is already closing is not restarted.
        if (!IsClosing)
            _timer.Start();
    }

    [RelayCommand]
    private void ActivateToast()
    {
        // The message is sent before dismissal starts.
        if (NavigateToPageKey != null)
            WeakReferenceMessenger.Default.Send(new NavigateToPageMessage(NavigateToPageKey.Value));
        BeginDismiss();
    }

    [RelayCommand]
    private void CloseToast() => BeginDismiss();

    private void BeginDismiss()
    {
        // This guard makes later calls no-ops, such as a tick after a click, so the callback runs
        // only once.
        if (IsClosing) return;
        IsClosing = true;
        _timer.Stop();
        _onDismiss.Invoke(this);
    }
}
