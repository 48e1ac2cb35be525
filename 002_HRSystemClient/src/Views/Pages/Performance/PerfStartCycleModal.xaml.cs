using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Performance;

// Modal to start a new performance review cycle
public partial class PerfStartCycleModal : UserControl
{
    /// <summary>
    /// Only loads the XAML markup; named elements exist after this call.
    /// </summary>
    public PerfStartCycleModal() => InitializeComponent();
}
