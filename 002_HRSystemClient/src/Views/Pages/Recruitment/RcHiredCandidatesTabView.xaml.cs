/*
 * WPF user control; the code-behind has just a constructor that loads the XAML layout on creation.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment
{
    public partial class RcHiredCandidatesTabView : UserControl
    {
        public RcHiredCandidatesTabView()
        {
            InitializeComponent();
        }
    }
}
