using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Performance;

// Modal to edit an existing goal
public partial class PerfEditGoalModal : UserControl
{
    /// <summary>
    /// Only loads the XAML markup; named elements exist after this call.
    /// </summary>
    public PerfEditGoalModal() => InitializeComponent();
}
