/*
 * Code-behind for the wizard step sidebar; construction only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages;

public partial class WizardStepSidebarView : UserControl
{
    public WizardStepSidebarView()
    {
        InitializeComponent();
    }
}
