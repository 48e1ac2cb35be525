/*
 * WPF user control whose code-behind just loads its XAML layout when constructed.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Performance;

// Reports Tab
public partial class PerfReportsTabView : UserControl
{
	public PerfReportsTabView() => InitializeComponent();
}
