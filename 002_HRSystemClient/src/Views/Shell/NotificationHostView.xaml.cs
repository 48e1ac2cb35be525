/*
 * Code-behind for the toast notification host. Hovering a toast card pauses its view model's
 * auto-dismiss, and leaving the card resumes it. When a toast's root Grid loads, it slides in from
 * the right and fades in. A handler watches the view model's IsClosing and plays the slide-out and
 * fade-out when it turns true. The handler is stored in the Grid's Tag so Unloaded can detach it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using HRSystem.Client.ViewModels.Notifications;

namespace HRSystem.Client.Views.Shell;

public partial class NotificationHostView : UserControl
{
    public NotificationHostView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns null when the sender is not a FrameworkElement or its DataContext is not a toast
    /// view model; the mouse handlers then do nothing.
    /// </summary>
    private static ToastItemViewModel? GetVm(object sender)
        => (sender as FrameworkElement)?.DataContext as ToastItemViewModel;

    private void ToastCard_MouseEnter(object sender, MouseEventArgs e)
    {
        if (GetVm(sender) is { } vm)
            vm.PauseAutoDismissCommand.Execute(null);
    }

    private void ToastCard_MouseLeave(object sender, MouseEventArgs e)
    {
        if (GetVm(sender) is { } vm)
            vm.ResumeAutoDismissCommand.Execute(null);
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Marks the routed click handled so it does not bubble on to ancestor elements.
        e.Handled = true;
    }

    private void ToastRoot_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Grid root || root.DataContext is not ToastItemViewModel vm)
            return;

        // Starts 380 px to the right so the first rendered frame matches the entry animation's
        // From value.
        var slide = new TranslateTransform(380, 0);
        root.RenderTransform = slide;

        PlayEntryAnimation(root, slide);

        PropertyChangedEventHandler? onChanged = null;
        onChanged = (_, args) =>
        {
            // Reacts only when IsClosing changes to true; other property changes, and a change
            // back to false, are ignored.
            if (args.PropertyName == nameof(ToastItemViewModel.IsClosing)
                && vm.IsClosing)
            {
                PlayExitAnimation(root, slide);
            }
        };
        vm.PropertyChanged += onChanged;
        // Keep the handler so Unloaded can detach it; store on Tag.
        root.Tag = onChanged;
    }

    private void ToastRoot_Unloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Grid root)
            return;

        if (root.DataContext is ToastItemViewModel vm
            && root.Tag is PropertyChangedEventHandler handler)
        {
            vm.PropertyChanged -= handler;
        }

        // Cleared in every case, so a later Loaded stores a fresh handler.
        root.Tag = null;
    }

    private static void PlayEntryAnimation(Grid root, TranslateTransform slide)
    {
        slide.BeginAnimation(
            TranslateTransform.XProperty,
            new DoubleAnimation(380, 0, TimeSpan.FromMilliseconds(350))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            });

        root.BeginAnimation(
            UIElement.OpacityProperty,
            new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(280)));
    }

    private static void PlayExitAnimation(Grid root, TranslateTransform slide)
    {
        // With no From value, the slide continues from the card's current X. An exit that starts
        // during entry therefore moves on from where the card is, out to 420 px.
        slide.BeginAnimation(
            TranslateTransform.XProperty,
            new DoubleAnimation(420, TimeSpan.FromMilliseconds(240))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            });

        root.BeginAnimation(
            UIElement.OpacityProperty,
            new DoubleAnimation(0, TimeSpan.FromMilliseconds(220)));
    }
}
