/*
 * Fades and scales the welcome modal in and out to follow ShellViewModel.IsWelcomeVisible. It
 * keeps a reference to the current view model and moves its PropertyChanged subscription whenever
 * the DataContext changes. Property changes are marshalled to the UI thread before animating.
 * Showing starts the card fade and a slightly delayed scale-up; hiding fades out and collapses the
 * control once the fade completes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Views.Shell;

public partial class WelcomeModalView : UserControl
{
    /// <summary>
    /// The view model currently subscribed to; null when the DataContext is not a ShellViewModel.
    /// </summary>
    private ShellViewModel? _vm;

    public WelcomeModalView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unsubscribes from the old view model so it no longer drives this view or keeps it
        // referenced.
        if (_vm != null) _vm.PropertyChanged -= OnVmPropertyChanged;

        _vm = e.NewValue as ShellViewModel;
        if (_vm != null)
        {
            _vm.PropertyChanged += OnVmPropertyChanged;
            if (_vm.IsWelcomeVisible)
                Dispatcher.BeginInvoke(ShowModal);
        }
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ShellViewModel.IsWelcomeVisible)) return;
        // Invoke runs the change on the UI thread, since PropertyChanged may be raised from
        // another thread.
        Dispatcher.Invoke(_vm!.IsWelcomeVisible ? ShowModal : HideModal);
    }

    private void ShowModal()
    {
        // Opacity is zeroed before the control becomes visible so it does not flash at full
        // opacity before the fade starts.
        Opacity    = 0;
        Visibility = Visibility.Visible;

        var sb = new Storyboard();

        var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.22));
        Storyboard.SetTarget(fadeIn, this);
        Storyboard.SetTargetProperty(fadeIn, new PropertyPath(OpacityProperty));
        sb.Children.Add(fadeIn);

        // The card grows from 88% to full size over 0.38 s, starting 0.04 s after the 0.22 s fade
        // begins.
        Scale(sb, CardScale, from: 0.88, to: 1.0, secs: 0.38, delay: 0.04);
        sb.Begin(this);
    }

    private void HideModal()
    {
        var sb = new Storyboard();

        var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(0.18));
        Storyboard.SetTarget(fadeOut, this);
        Storyboard.SetTargetProperty(fadeOut, new PropertyPath(OpacityProperty));
        sb.Children.Add(fadeOut);

        // The control collapses only after the 0.18 s fade finishes, so the fade stays visible.
        sb.Completed += (_, _) => Visibility = Visibility.Collapsed;
        sb.Begin(this);
    }

    /// <summary>
    /// Adds matching ScaleX and ScaleY animations to the storyboard so the target scales evenly.
    /// Both use one ease-out curve and the same delay.
    /// </summary>
    private static void Scale(Storyboard sb, System.Windows.Media.ScaleTransform target,
        double from, double to, double secs, double delay)
    {
        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };

        foreach (var prop in new[] { ScaleTransform.ScaleXProperty, ScaleTransform.ScaleYProperty })
        {
            var anim = new DoubleAnimation(from, to, TimeSpan.FromSeconds(secs))
            {
                BeginTime      = TimeSpan.FromSeconds(delay),
                EasingFunction = ease
            };
            Storyboard.SetTarget(anim, target);
            Storyboard.SetTargetProperty(anim, new PropertyPath(prop));
            sb.Children.Add(anim);
        }
    }
}
