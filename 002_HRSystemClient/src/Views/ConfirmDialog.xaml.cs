using System.Windows.Controls;

namespace HRSystem.Client.Views;

/// <summary>
/// User control for a styled confirm dialog
/// </summary>
public partial class ConfirmDialog : UserControl
{
    /// <summary>
    /// Has no code-behind logic beyond loading its XAML.
    /// </summary>
    public ConfirmDialog() => InitializeComponent();
}
