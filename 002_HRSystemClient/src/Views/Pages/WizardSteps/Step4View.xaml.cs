/*
 * Code-behind for the fourth wizard step; it only loads the XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.WizardSteps;

public partial class Step4View : UserControl
{
    public Step4View()
    {
        InitializeComponent();
    }
}
