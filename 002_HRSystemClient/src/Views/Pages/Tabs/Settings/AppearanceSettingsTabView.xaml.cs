/*
 * Code-behind whose constructor only loads the control's markup and holds no logic.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Tabs.Settings
{
    public partial class AppearanceSettingsTabView : UserControl
    {
        public AppearanceSettingsTabView()
        {
            InitializeComponent();
        }
    }
}
