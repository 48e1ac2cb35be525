/*
 * WPF user control whose constructor loads its XAML markup and adds no other logic.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment
{
    public partial class RcEditJobModal : UserControl
    {
        public RcEditJobModal() => InitializeComponent();
    }
}
