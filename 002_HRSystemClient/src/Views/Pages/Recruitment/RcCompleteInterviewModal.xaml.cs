/*
 * Code-behind with no logic of its own; construction only builds the XAML-defined content.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment
{
    public partial class RcCompleteInterviewModal : UserControl
    {
        public RcCompleteInterviewModal()
        {
            InitializeComponent();
        }
    }
}
