using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Performance;

// Modal to create a new goal
public partial class PerfCreateGoalModal : UserControl
{
    /// <summary>
    /// Only loads the XAML markup; named elements exist after this call.
    /// </summary>
    public PerfCreateGoalModal() => InitializeComponent();
}
