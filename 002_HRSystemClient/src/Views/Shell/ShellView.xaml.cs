/*
 * Code-behind for the shell's floating hover icon and its quick-actions panel. Storyboards are
 * looked up once the view has loaded. Clicking the icon toggles the panel, and clicking the dimmed
 * overlay closes it. A left-button press starts a possible drag, which becomes a real drag only
 * past a small threshold; on release the icon slides to the nearest side. The drag handlers share
 * the press and drag fields, so they rely on the down, move and up events arriving in that order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace HRSystem.Client.Views.Shell;

public partial class ShellView : UserControl
{
    /// <summary>
    /// Null until OnLoaded runs; the null-conditional Begin calls make earlier calls do nothing.
    /// </summary>
    private Storyboard? _showStoryboard, _hideStoryboard;
    private Storyboard? _btnHoverAnim, _btnLeaveAnim;
    private bool _isPanelOpen = false;

    // ── Drag state ──
    private bool _isDragging = false;
    /// <summary>
    /// Set by a left press on the icon and cleared on release; move events are ignored unless this
    /// is set.
    /// </summary>
    private bool _isPressingHoverIcon = false;
    private Point _pressStart;
    /// <summary>
    /// Transform offsets when the press began; new positions are these offsets plus the pointer
    /// movement.
    /// </summary>
    private double _dragStartX, _dragStartY;

    public ShellView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    /// <summary>
    /// FindResource runs here rather than in the constructor and throws if a key is missing.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _showStoryboard = (Storyboard)FindResource("ShowQuickActions");
        _hideStoryboard = (Storyboard)FindResource("HideQuickActions");
        _btnHoverAnim = (Storyboard)FindResource("BtnHoverAnim");
        _btnLeaveAnim = (Storyboard)FindResource("BtnLeaveAnim");

        // Wire up the embedded panel's close request once the view is loaded
        QuickActionsPanelContent.CloseRequested += (_, _) => HidePanel();
    }

    // ── Panel show / hide ────────────────────────────────────────────────
    private void ShowPanel()
    {
        // Makes the overlay visible so the next outside click reaches PanelOverlay_MouseDown and
        // closes the panel.
        _isPanelOpen = true;
        PanelOverlay.Visibility = Visibility.Visible;
        QuickActionsPanel.IsHitTestVisible = true;
        _showStoryboard?.Begin(this, true);
    }

    private void HidePanel()
    {
        _isPanelOpen = false;
        PanelOverlay.Visibility = Visibility.Collapsed;
        QuickActionsPanel.IsHitTestVisible = false;
        _hideStoryboard?.Begin(this, true);
    }

    // ── Hover icon events ────────────────────────────────────────────────
    private void HoverIcon_MouseEnter(object sender, MouseEventArgs e)
        => _btnHoverAnim?.Begin(this, true);

    /// <summary>
    /// While dragging, the leave storyboard is skipped because it would animate the same transform
    /// the drag is moving.
    /// </summary>
    private void HoverIcon_MouseLeave(object sender, MouseEventArgs e)
    {
        if (!_isDragging)
            _btnLeaveAnim?.Begin(this, true);
    }

    private void HoverIcon_Click(object sender, RoutedEventArgs e)
    {
        if (_isPanelOpen) HidePanel(); else ShowPanel();
    }

    // ── Drag handlers for the hover icon ────────────────────────────────
    private void HoverIcon_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left) return;
        // Stop any active hover/leave animations so they don't fight the drag transform
        HoverIconTransform.BeginAnimation(TranslateTransform.XProperty, null);
        HoverIconTransform.BeginAnimation(TranslateTransform.YProperty, null);
        _isPressingHoverIcon = true;
        _pressStart = e.GetPosition(this);
        _dragStartX = HoverIconTransform.X;
        _dragStartY = HoverIconTransform.Y;
        _isDragging = false;
    }

    private void HoverIcon_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (!_isPressingHoverIcon || e.LeftButton != MouseButtonState.Pressed) return;

        Point current = e.GetPosition(this);
        double dx = current.X - _pressStart.X;
        double dy = current.Y - _pressStart.Y;

        // The pointer must move more than 5 px on either axis before a press counts as a drag;
        // smaller movements stay a click. Capturing the mouse keeps move events arriving when the
        // pointer leaves the icon.
        if (!_isDragging && (Math.Abs(dx) > 5 || Math.Abs(dy) > 5))
        {
            _isDragging = true;
            HoverIcon.CaptureMouse();
        }

        if (!_isDragging) return;

        HoverIconTransform.X = _dragStartX + dx;
        HoverIconTransform.Y = _dragStartY + dy;
        // Marking the move handled keeps the button from treating drag movement as its own.
        e.Handled = true;
    }

    private void HoverIcon_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        _isPressingHoverIcon = false;
        // A release without a drag is left unhandled, so the button's Click can toggle the panel.
        if (!_isDragging) return;   // was a click, let Click handler deal

        _isDragging = false;
        HoverIcon.ReleaseMouseCapture();
        SnapHoverIconToEdge();
    }

    // Snap to nearest horizontal edge (right or left of the ShellView container)
    private void SnapHoverIconToEdge()
    {
        // Get the container's actual width from the hover icon's parent
        var parent = VisualTreeHelper.GetParent(HoverIcon) as FrameworkElement;
        if (parent == null) return;

        double containerW = parent.ActualWidth;
        // Falls back to 38 px when the icon has not been measured yet.
        double iconW = HoverIcon.ActualWidth > 0 ? HoverIcon.ActualWidth : 38;

        // If the icon center is in the right half of the container, dock right (16 px from right)
        double rightMargin = 16;
        double targetX;

        // The icon's resting left edge is containerW - 16 - iconW, and X shifts it. Example:
        // containerW 400 and iconW 38 give a resting centre of 365. With X of -200 the centre is
        // 165, which is below 200, so the icon docks left at 16 - (400 - 16 - 38) = -330, placing
        // its left edge 16 px from the left.
        double currentCenter = (containerW - rightMargin - iconW / 2.0) + HoverIconTransform.X;
        bool dockRight = currentCenter >= containerW / 2.0;

        if (dockRight)
            targetX = 0;   // default position already shows the right margin
        else
            targetX = rightMargin - (containerW - rightMargin - iconW); // dock left with 16px margin

        double startX = HoverIconTransform.X;

        // The base value is set to the target first because FillBehavior.Stop drops the animated
        // value when the animation ends; without this the icon would jump back to startX.
        HoverIconTransform.X = targetX;

        var anim = new DoubleAnimation
        {
            From = startX,
            To = targetX,
            Duration = TimeSpan.FromMilliseconds(280),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            FillBehavior = FillBehavior.Stop
        };
        HoverIconTransform.BeginAnimation(TranslateTransform.XProperty, anim);
    }

    /// <summary>
    /// Any press on the overlay outside the panel closes it.
    /// </summary>
    private void PanelOverlay_MouseDown(object sender, MouseButtonEventArgs e)
    {
        HidePanel();
    }

    // ── Hide hover icon ──────────────────────────────────────────────────
    private void HideHoverIcon_Click(object sender, RoutedEventArgs e)
    {
        HidePanel();
        HoverIcon.Visibility = Visibility.Collapsed;
        RestoreTab.Visibility = Visibility.Visible;
    }

    // ── Show hover icon (context menu) ───────────────────────────────────
    private void ShowHoverIcon_Click(object sender, RoutedEventArgs e)
    {
        HoverIcon.Visibility = Visibility.Visible;
        RestoreTab.Visibility = Visibility.Collapsed;
    }

    // ── Restore button click ─────────────────────────────────────────────
    private void RestoreTab_Click(object sender, RoutedEventArgs e)
    {
        HoverIcon.Visibility = Visibility.Visible;
        RestoreTab.Visibility = Visibility.Collapsed;
    }

    // ── Reset position (context menu) ────────────────────────────────────
    private void ResetHoverIconPosition_Click(object sender, RoutedEventArgs e)
    {
        // Animations are cleared first; otherwise they would override the reset values. Y stays
        // where the drag left it until this reset.
        HoverIconTransform.BeginAnimation(TranslateTransform.XProperty, null);
        HoverIconTransform.BeginAnimation(TranslateTransform.YProperty, null);
        HoverIconTransform.X = 0;
        HoverIconTransform.Y = 0;
    }
}
