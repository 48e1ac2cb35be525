/*
 * WPF user control whose constructor loads the XAML layout and does nothing else.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment
{
    public partial class RcMoveStageModal : UserControl
    {
        public RcMoveStageModal() => InitializeComponent();
    }
}
