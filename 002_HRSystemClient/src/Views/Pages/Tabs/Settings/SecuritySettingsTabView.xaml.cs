/*
 * Keeps three password fields in step with a security settings view model, each field being a
 * PasswordBox paired with a plain TextBox. A change in either control of a pair is written into
 * the matching view model property. The eye toggles swap which control is shown and copy the text
 * across. In the other direction, the view listens to the view model's PropertyChanged,
 * re-subscribing whenever the DataContext changes, and empties both controls of a pair when that
 * property becomes null or empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Tabs.Settings
{
    public partial class SecuritySettingsTabView : UserControl
    {
        /// <summary>
        /// Reveal state for each field starts false, so the PasswordBox shows first and the first
        /// toggle click reveals the text.
        /// </summary>
        private bool _currentVisible;
        private bool _newVisible;
        private bool _confirmVisible;

        public SecuritySettingsTabView()
        {
            InitializeComponent();
            // Subscribing here lets the handler attach to each view model assigned later and
            // detach from the one it replaces.
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Null when the DataContext is missing or of another type, in which case every handler
        /// returns without doing anything.
        /// </summary>
        private HRSystem.Client.ViewModels.Pages.SecuritySettingsTabViewModel? ViewModel
            => DataContext as HRSystem.Client.ViewModels.Pages.SecuritySettingsTabViewModel;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old view model stops it from clearing this view's controls once
            // it has been replaced.
            if (e.OldValue is System.ComponentModel.INotifyPropertyChanged oldVm)
                oldVm.PropertyChanged -= OnViewModelPropertyChanged;
            if (e.NewValue is System.ComponentModel.INotifyPropertyChanged newVm)
                newVm.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ViewModel == null) return;
            
            // When CurrentPassword is cleared, also clear the UI password boxes
            if (e.PropertyName == nameof(ViewModel.CurrentPassword) && string.IsNullOrEmpty(ViewModel.CurrentPassword))
            {
                // Skips controls that are already empty; clearing a filled control raises its
                // change handler, which writes the empty text back into the same property.
                if (CurrentPasswordBox.Password.Length > 0 || CurrentPasswordText.Text.Length > 0)
                {
                    CurrentPasswordBox.Clear();
                    CurrentPasswordText.Clear();
                }
            }
            
            // When NewPassword is cleared, also clear the UI password boxes
            if (e.PropertyName == nameof(ViewModel.NewPassword) && string.IsNullOrEmpty(ViewModel.NewPassword))
            {
                if (NewPasswordBox.Password.Length > 0 || NewPasswordText.Text.Length > 0)
                {
                    NewPasswordBox.Clear();
                    NewPasswordText.Clear();
                }
            }
            
            // When ConfirmNewPassword is cleared, also clear the UI password boxes
            if (e.PropertyName == nameof(ViewModel.ConfirmNewPassword) && string.IsNullOrEmpty(ViewModel.ConfirmNewPassword))
            {
                if (ConfirmNewPasswordBox.Password.Length > 0 || ConfirmNewPasswordText.Text.Length > 0)
                {
                    ConfirmNewPasswordBox.Clear();
                    ConfirmNewPasswordText.Clear();
                }
            }
        }

        // ── Password visibility toggles ────────────────────────

        private static void ApplyReveal(
            PasswordBox pb, TextBox tb,
            UIElement openIcon, UIElement closedIcon,
            bool show)
        {
            // Copying the masked password into the TextBox raises TextChanged, which writes the
            // same value to the view model, and moving the caret to the end lets typing continue
            // after the existing text.
            if (show)
            {
                tb.Text = pb.Password;
                tb.Visibility = Visibility.Visible;
                pb.Visibility = Visibility.Collapsed;
                openIcon.Visibility = Visibility.Visible;
                closedIcon.Visibility = Visibility.Collapsed;
                tb.Focus();
                tb.CaretIndex = tb.Text.Length;
            }
            else
            {
                // Copying back carries any edits made while the text was shown into the
                // PasswordBox, whose PasswordChanged handler then writes the value to the view
                // model.
                pb.Password = tb.Text;
                pb.Visibility = Visibility.Visible;
                tb.Visibility = Visibility.Collapsed;
                openIcon.Visibility = Visibility.Collapsed;
                closedIcon.Visibility = Visibility.Visible;
            }
        }

        private void CurrentToggle_Click(object sender, RoutedEventArgs e)
        {
            // The flag flips before ApplyReveal, so it always matches the state now on screen; the
            // other two toggles follow the same pattern.
            _currentVisible = !_currentVisible;
            ApplyReveal(CurrentPasswordBox, CurrentPasswordText, CurEyeOpen, CurEyeClosed, _currentVisible);
        }

        private void NewToggle_Click(object sender, RoutedEventArgs e)
        {
            _newVisible = !_newVisible;
            ApplyReveal(NewPasswordBox, NewPasswordText, NewEyeOpen, NewEyeClosed, _newVisible);
        }

        private void ConfirmToggle_Click(object sender, RoutedEventArgs e)
        {
            _confirmVisible = !_confirmVisible;
            ApplyReveal(ConfirmNewPasswordBox, ConfirmNewPasswordText, ConfEyeOpen, ConfEyeClosed, _confirmVisible);
        }

        // ── Sync TextBox → ViewModel ───────────────────────────
        
        private void CurrentPasswordText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Also runs when ApplyReveal or a clear changes the text, not only when the user
            // types.
            if (ViewModel != null) 
                ViewModel.CurrentPassword = CurrentPasswordText.Text;
        }

        private void NewPasswordText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel != null) 
                ViewModel.NewPassword = NewPasswordText.Text;
        }

        private void ConfirmNewPasswordText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel != null) 
                ViewModel.ConfirmNewPassword = ConfirmNewPasswordText.Text;
        }

        // ── Sync PasswordBox → ViewModel ──────────────────────
        
        private void CurrentPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Mirrors the TextBox handlers for the masked control; both controls write to the same
            // view model property, so the last change wins.
            if (ViewModel != null) 
                ViewModel.CurrentPassword = CurrentPasswordBox.Password;
        }

        private void NewPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null) 
                ViewModel.NewPassword = NewPasswordBox.Password;
        }

        private void ConfirmNewPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null) 
                ViewModel.ConfirmNewPassword = ConfirmNewPasswordBox.Password;
        }
    }
}
