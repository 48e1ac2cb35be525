/*
 * WPF user control; the only code-behind step is loading its XAML layout at construction.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment
{
    public partial class RcPipelineCandidateProfileView : UserControl
    {
        public RcPipelineCandidateProfileView() => InitializeComponent();
    }
}
