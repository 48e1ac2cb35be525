/*
 * Code-behind for the quick-actions panel, which cannot close itself. Its close button and its
 * action buttons all raise CloseRequested, and the host hides the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.Views.Shell;

public partial class QuickActionsPanelView : UserControl
{
    /// <summary>Raised when the panel wants to close itself.</summary>
    public event EventHandler? CloseRequested;

    public QuickActionsPanelView()
    {
        InitializeComponent();
    }

    private void ClosePanel_Click(object sender, RoutedEventArgs e)
        => CloseRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Action buttons do no work here beyond asking the host to close the panel.
    /// </summary>
    private void ActionBtn_Click(object sender, RoutedEventArgs e)
        => CloseRequested?.Invoke(this, EventArgs.Empty);
}
