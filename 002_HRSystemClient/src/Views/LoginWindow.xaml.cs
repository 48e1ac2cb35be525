/*
 * Login window that uses the injected LoginViewModel as its data context.
 */
using System.Windows;
using System.Windows.Controls;
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Views;

public partial class LoginWindow : Window
{
    public LoginViewModel ViewModel { get; }

    public LoginWindow(LoginViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = ViewModel;
    }

    /// <summary>
    /// WPF's PasswordBox.Password is not a dependency property, so each change is copied into the
    /// view model here.
    /// </summary>
    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (sender is PasswordBox box)
            ViewModel.Password = box.Password;
    }
}
