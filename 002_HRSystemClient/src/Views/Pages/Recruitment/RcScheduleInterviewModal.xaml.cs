using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment;

// Modal to schedule a new interview
public partial class RcScheduleInterviewModal : UserControl
{
    /// <summary>
    /// Only loads the XAML markup; named elements exist after this call.
    /// </summary>
    public RcScheduleInterviewModal() => InitializeComponent();
}
