/*
 * Error dialog view; its code-behind only loads the XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Shell;

public partial class ErrorDialogView : UserControl
{
    public ErrorDialogView()
    {
        InitializeComponent();
    }
}
