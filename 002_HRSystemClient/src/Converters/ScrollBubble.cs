/*
 * Lets a nested ScrollViewer pass wheel scrolling to its container once it can scroll no further
 * in the wheel's direction. Setting the attached Enabled property subscribes or unsubscribes the
 * viewer's PreviewMouseWheel handler, which swallows those edge events and re-raises them as
 * MouseWheel on the viewer's logical parent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HRSystem.Client.Converters;

/// <summary>
/// Attached behavior that bubbles unhandled wheel events from a scrollable ScrollViewer
/// to its parent, preventing "trapped" scrolling at the bottom of inner panels.
/// </summary>
public static class ScrollBubble
{
    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached(
            "Enabled",
            typeof(bool),
            typeof(ScrollBubble),
            new PropertyMetadata(false, OnEnabledChanged));

    public static bool GetEnabled(DependencyObject obj) =>
        (bool)obj.GetValue(EnabledProperty);

    public static void SetEnabled(DependencyObject obj, bool value) =>
        obj.SetValue(EnabledProperty, value);

    private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Elements that are not ScrollViewers accept the property but get no behaviour.
        if (d is not ScrollViewer viewer) return;

        if ((bool)e.NewValue)
        {
            viewer.PreviewMouseWheel += OnPreviewMouseWheel;
        }
        else
        {
            viewer.PreviewMouseWheel -= OnPreviewMouseWheel;
        }
    }

    private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        var viewer = (ScrollViewer)sender;

        // Positive Delta means wheel up. For example, Delta -120 with VerticalOffset 300 and
        // ScrollableHeight 300 counts as at bottom. Content that fits entirely (ScrollableHeight
        // 0) passes both directions on.
        bool isAtTop = e.Delta > 0 && viewer.VerticalOffset == 0;
        bool isAtBottom = e.Delta < 0 && viewer.VerticalOffset >= viewer.ScrollableHeight;

        if (isAtTop || isAtBottom)
        {
            // Mark as handled so parent ScrollViewer can pick it up
            e.Handled = true;

            var parent = viewer.Parent as UIElement;
            // Without a UIElement parent the event is still marked handled, so the wheel does
            // nothing.
            if (parent != null)
            {
                var args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent,
                    Source = sender
                };
                parent.RaiseEvent(args);
            }
        }
    }
}
