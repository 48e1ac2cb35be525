using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HRSystem.Client.ViewModels.Pages;

namespace HRSystem.Client.Views.Pages.Performance;

// Detail panel showing review information
public partial class PerfReviewDetailPanel : UserControl
{
	/// <summary>
	/// Loads the XAML markup; the backdrop click is the only code-behind logic.
	/// </summary>
	public PerfReviewDetailPanel()
	{
		InitializeComponent();
	}

	/// <summary>
	/// e.Handled stays false, so this mouse-down keeps bubbling to parent elements.
	/// </summary>
	private void Backdrop_MouseDown(object sender, MouseButtonEventArgs e)
	{
		// Close the panel when clicking backdrop
		if (DataContext is PerformanceViewModel vm)
		{
			// The command needs no parameter, so null is passed.
			vm.CloseReviewDetailCommand.Execute(null);
		}
	}
}
