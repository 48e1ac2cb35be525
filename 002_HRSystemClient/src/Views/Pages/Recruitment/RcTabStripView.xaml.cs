/*
 * WPF user control whose only code-behind is a constructor that loads its XAML layout.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment
{
    public partial class RcTabStripView : UserControl
    {
        public RcTabStripView() => InitializeComponent();
    }
}
