/*
 * Code-behind whose constructor only loads the control's markup, with no other logic.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment
{
    public partial class RcCandidatesTabView : UserControl
    {
        public RcCandidatesTabView()
        {
            InitializeComponent();
        }
    }
}
