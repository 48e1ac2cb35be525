/*
 * WPF user control whose code-behind just loads the XAML markup when constructed.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment
{
    public partial class RcPipelineTabView : UserControl
    {
        public RcPipelineTabView() => InitializeComponent();
    }
}
