/*
 * Builds its content from the matching XAML through InitializeComponent and holds no other logic.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Tabs;

/// <summary>The employee profile's compensation tab (EmployeeProfileCompensationViewModel).</summary>
public partial class EmployeeProfileCompensationTabView : UserControl
{
    public EmployeeProfileCompensationTabView()
    {
        InitializeComponent();
    }
}
