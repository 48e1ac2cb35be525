using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Performance;

// Reviews Tab - Manage performance reviews
public partial class PerfReviewsTabView : UserControl
{
	/// <summary>
	/// Only loads the XAML markup; the code-behind adds no other behaviour.
	/// </summary>
	public PerfReviewsTabView() => InitializeComponent();
}
