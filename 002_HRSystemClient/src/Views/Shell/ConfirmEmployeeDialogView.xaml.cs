/*
 * Dialog view for confirming an employee; its code-behind only loads the XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Shell;

public partial class ConfirmEmployeeDialogView : UserControl
{
    public ConfirmEmployeeDialogView()
    {
        InitializeComponent();
    }
}
