/*
 * Code-behind whose constructor only builds the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Tabs.Settings
{
    public partial class SystemRoleTabView : UserControl
    {
        public SystemRoleTabView()
        {
            InitializeComponent();
        }
    }
}
