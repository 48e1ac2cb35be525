/*
 * Code-behind for a header user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.CreateCompany;

public partial class CtlMainContentHeader : UserControl
{
    public CtlMainContentHeader()
    {
        InitializeComponent();
    }
}
