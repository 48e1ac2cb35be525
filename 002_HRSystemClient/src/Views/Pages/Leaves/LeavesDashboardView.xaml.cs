using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Leaves;

/// <summary>The leaves dashboard tab: request counts and the live activity to approve or reject.</summary>
public partial class LeavesDashboardView : UserControl
{
    public LeavesDashboardView()
    {
        InitializeComponent();
    }
}
