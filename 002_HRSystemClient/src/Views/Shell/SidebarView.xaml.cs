/*
 * Code-behind for the sidebar; it only loads its XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Shell;

public partial class SidebarView : UserControl
{
    public SidebarView()
    {
        InitializeComponent();
    }
}
