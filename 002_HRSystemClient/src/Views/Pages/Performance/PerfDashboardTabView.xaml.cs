/*
 * WPF user control whose constructor only loads the XAML layout, with no other logic.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Performance;

// Performance Dashboard Tab
public partial class PerfDashboardTabView : UserControl
{
    public PerfDashboardTabView()
    {
        InitializeComponent();
    }
}
