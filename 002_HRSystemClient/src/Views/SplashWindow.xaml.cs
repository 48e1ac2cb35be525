/*
 * Splash window that can fade itself out over 300 ms and close once the fade ends.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace HRSystem.Client.Views;

public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
    }

    public void FadeOutAndClose()
    {
        var fade = new DoubleAnimation
        {
            From = 1,
            To = 0,
            Duration = TimeSpan.FromMilliseconds(300),
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
        };
        // Close runs only on the animation's Completed event, so the fade is shown before the
        // window disappears.
        fade.Completed += (_, _) => Close();
        BeginAnimation(OpacityProperty, fade);
    }
}
