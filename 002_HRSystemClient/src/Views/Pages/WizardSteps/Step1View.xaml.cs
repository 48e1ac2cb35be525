/*
 * Code-behind for the first wizard step: it caps the birth date picker at today, and when the
 * first name, last name or work email field loses focus it tells a Step1ViewModel data context
 * that the field was touched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using HRSystem.Client.ViewModels.Pages.WizardSteps;

namespace HRSystem.Client.Views.Pages.WizardSteps;

public partial class Step1View : UserControl
{
    public Step1View()
    {
        InitializeComponent();
        DobPicker.DisplayDateEnd = DateTime.Today;
    }

    private void FirstName_LostFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is Step1ViewModel vm)
            vm.MarkFirstNameTouched();
    }

    private void LastName_LostFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is Step1ViewModel vm)
            vm.MarkLastNameTouched();
    }

    private void WorkEmail_LostFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is Step1ViewModel vm)
            vm.MarkWorkEmailTouched();
    }
}
