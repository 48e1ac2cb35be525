using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Leaves;

/// <summary>The leaves calendar tab: a month of approved leave by day.</summary>
public partial class LeavesCalendarView : UserControl
{
    public LeavesCalendarView()
    {
        InitializeComponent();
    }
}
