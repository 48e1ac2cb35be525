/*
 * Code-behind for the role management page; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages;

public partial class RoleManagementPage : UserControl
{
    public RoleManagementPage()
    {
        InitializeComponent();
    }
}
