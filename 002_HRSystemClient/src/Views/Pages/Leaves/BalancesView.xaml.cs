using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Leaves;

/// <summary>The leave balances tab: each employee's entitlement, use and remainder.</summary>
public partial class BalancesView : UserControl
{
    public BalancesView()
    {
        InitializeComponent();
    }
}
