/*
 * Code-behind whose constructor only builds the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment
{
    public partial class RcAddCandidateModal : UserControl
    {
        public RcAddCandidateModal()
        {
            InitializeComponent();
        }
    }
}
