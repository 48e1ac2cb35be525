/*
 * Bridges the two PasswordBox controls of the forgot-password dialog, whose Password cannot be
 * bound, to ForgotPasswordViewModel. Each box copies its text to NewPassword or ConfirmPassword on
 * every change. Both boxes are wiped when DataContext changes, when the view model closes, and
 * when it reaches the password step with NewPassword empty.
 */
using System.Windows.Controls;
using System.Windows;
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Views.login;

/// <summary>
/// Interaction logic for ForgotPasswordDialogView.xaml
/// </summary>
public partial class ForgotPasswordDialogView : UserControl
{
    /// <summary>
    /// Held so the PropertyChanged handler can be removed from the previous view model.
    /// </summary>
    private ForgotPasswordViewModel? _boundVm;

    public ForgotPasswordDialogView()
    {
        InitializeComponent();

        // Attach once the DataContext is set.
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_boundVm is not null)
        {
            _boundVm.PropertyChanged -= OnVmPropertyChanged;
        }

        // e.NewValue is the context that just took effect; any other type leaves _boundVm null.
        _boundVm = e.NewValue as ForgotPasswordViewModel;

        if (_boundVm is not null)
        {
            _boundVm.PropertyChanged += OnVmPropertyChanged;
        }

        // Runs on every DataContext change, including a change to null.
        ClearPasswordBoxes();
    }

    private void OnVmPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // PasswordBox.Password is not bindable, so wipe the entry fields whenever
        // the flow is reset (stage cleared/started) or re-entered at the new-password stage.
        if (e.PropertyName is nameof(ForgotPasswordViewModel.IsOpen)
                              or nameof(ForgotPasswordViewModel.IsPasswordStep)
                              or nameof(ForgotPasswordViewModel.Step)
                           && _boundVm is not null
                           && (!_boundVm.IsOpen ||
                               (_boundVm.IsPasswordStep && _boundVm.NewPassword == string.Empty)))
        {
            // The is-pattern accepts any of the three names, then the && terms require a closed
            // dialog or the password step with NewPassword empty; e.g. Step changing while IsOpen
            // is false clears the boxes.
            ClearPasswordBoxes();
        }
    }

    private void ClearPasswordBoxes()
    {
        // Clearing raises PasswordChanged, which pushes empty strings into NewPassword and
        // ConfirmPassword whenever a ForgotPasswordViewModel is the DataContext.
        NewPasswordBox.Password = string.Empty;
        ConfirmPasswordBox.Password = string.Empty;
    }

    private void NewPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is ForgotPasswordViewModel vm)
        {
            vm.NewPassword = NewPasswordBox.Password;
        }
    }

    private void ConfirmPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is ForgotPasswordViewModel vm)
        {
            vm.ConfirmPassword = ConfirmPasswordBox.Password;
        }
    }
}
