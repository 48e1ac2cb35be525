/*
 * On first load, fades the dashboard from transparent to opaque while sliding it up 30 pixels,
 * both over 0.45 s with a cubic ease-out. The constructor sets the starting state so the control
 * never renders fully visible before the animation begins.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace HRSystem.Client.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
        Opacity = 0;
        RenderTransform = new TranslateTransform(0, 30);
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribes so a later Loaded, for example after the control is removed and re-added to
        // the visual tree, does not replay the animation.
        Loaded -= OnLoaded;

        var storyboard = new Storyboard();
        var easing = new CubicEase { EasingMode = EasingMode.EaseOut };

        var fade = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.45))
        {
            EasingFunction = easing
        };
        Storyboard.SetTarget(fade, this);
        Storyboard.SetTargetProperty(fade, new PropertyPath("Opacity"));
        storyboard.Children.Add(fade);

        var slide = new DoubleAnimation(30, 0, TimeSpan.FromSeconds(0.45))
        {
            EasingFunction = easing
        };
        Storyboard.SetTarget(slide, this);
        // This path resolves only while RenderTransform is the TranslateTransform set in the
        // constructor.
        Storyboard.SetTargetProperty(slide, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
        storyboard.Children.Add(slide);

        storyboard.Begin(this);
    }
}
