/*
 * Standalone setup control that copies both password boxes into its StandaloneSetupViewModel on
 * each change.
 */
using System.Windows;
using System.Windows.Controls;
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Views.Standalone;

public partial class CtlStandaloneSetup : UserControl
{
    public CtlStandaloneSetup()
    {
        InitializeComponent();
    }

    private void AdminPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        // DataContext is read when the event fires; if it is not a StandaloneSetupViewModel, the
        // typed text is not stored.
        if (DataContext is StandaloneSetupViewModel vm)
            vm.AdminPassword = AdminPasswordBox.Password;
    }

    private void ConfirmPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is StandaloneSetupViewModel vm)
            vm.ConfirmPassword = ConfirmPasswordBox.Password;
    }
}
