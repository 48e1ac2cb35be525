using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Leaves;

/// <summary>The leaves reports tab: totals, leave days by department and the distribution by type.</summary>
public partial class LeavesReportsView : UserControl
{
    public LeavesReportsView()
    {
        InitializeComponent();
    }
}
