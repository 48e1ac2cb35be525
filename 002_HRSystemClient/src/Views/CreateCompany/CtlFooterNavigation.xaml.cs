/*
 * Code-behind for a footer user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.CreateCompany;

public partial class CtlFooterNavigation : UserControl
{
    public CtlFooterNavigation()
    {
        InitializeComponent();
    }
}
