using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Tabs;

/// <summary>The employee profile's contracts tab (EmployeeProfileContractsViewModel).</summary>
public partial class EmployeeProfileContractsTabView : UserControl
{
    public EmployeeProfileContractsTabView()
    {
        InitializeComponent();
    }
}
