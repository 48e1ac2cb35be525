/*
 * WPF user control; its constructor only loads the XAML layout and nothing else.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment
{
    public partial class RcDashboardTabView : UserControl
    {
        public RcDashboardTabView() => InitializeComponent();
    }
}
