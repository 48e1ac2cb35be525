/*
 * WPF user control; construction loads the XAML markup and does nothing more here.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Performance;

// Goals Tab
public partial class PerfGoalsTabView : UserControl
{
	public PerfGoalsTabView() => InitializeComponent();
}
