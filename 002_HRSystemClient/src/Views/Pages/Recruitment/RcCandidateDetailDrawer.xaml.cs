/*
 * Code-behind that only builds the control's XAML-defined content when it is constructed.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment
{
    public partial class RcCandidateDetailDrawer : UserControl
    {
        public RcCandidateDetailDrawer()
        {
            InitializeComponent();
        }
    }
}
