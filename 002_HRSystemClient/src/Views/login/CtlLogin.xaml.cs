/*
 * Login form with a masked password box and a plain text box that hold the same password, a button
 * to switch between them, and hover coloring for the eye icon. _isPasswordVisible decides which
 * box is shown and which one Password reads. Each box pushes its value to
 * ShellLoginViewModel.Password when that is the DataContext, and in visible mode copies it into
 * the other box with the other box's handler detached so the copy does not bounce back. Toggling
 * copies the value from the box being hidden into the box being shown.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Animation;
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Views.login;

/// <summary>
/// Interaction logic for CtlLogin.xaml
/// </summary>
public partial class CtlLogin : UserControl
{
    /// <summary>
    /// False means PasswordBox is shown; true means PasswordTextBox is shown.
    /// </summary>
    private bool _isPasswordVisible = false;

    public CtlLogin()
    {
        InitializeComponent();
    }

    private void TogglePasswordButton_Click(object sender, RoutedEventArgs e)
    {
        // Flipped first, so the branch below handles the new state.
        _isPasswordVisible = !_isPasswordVisible;
        
        // Looked up by name on every click; both results are dereferenced with ! below, so both
        // elements must exist with these exact types.
        var eyeOpenIcon = FindName("EyeOpenIcon") as Path;
        var eyeClosedIcon = FindName("EyeClosedIcon") as Grid;
        
        if (_isPasswordVisible)
        {
            // Show password
            PasswordTextBox.Text = PasswordBox.Password;
            // Setting the text above raises TextChanged with the flag already true, so that
            // handler writes the same value into PasswordBox with PasswordChanged detached.
            PasswordTextBox.Visibility = Visibility.Visible;
            PasswordBox.Visibility = Visibility.Collapsed;
            
            // Update icon - show open eye
            eyeOpenIcon!.Visibility = Visibility.Visible;
            eyeClosedIcon!.Visibility = Visibility.Collapsed;
        }
        else
        {
            // Hide password
            PasswordBox.Password = PasswordTextBox.Text;
            // The assignment above raises PasswordChanged, but with the flag now false that
            // handler only updates the view model.
            PasswordBox.Visibility = Visibility.Visible;
            PasswordTextBox.Visibility = Visibility.Collapsed;
            
            // Update icon - show closed eye
            eyeOpenIcon!.Visibility = Visibility.Collapsed;
            eyeClosedIcon!.Visibility = Visibility.Visible;
        }
    }

    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        // Update ViewModel
        if (DataContext is ShellLoginViewModel viewModel)
        {
            // With any other DataContext the password stays only in the controls.
            viewModel.Password = PasswordBox.Password;
        }
        
        // Sync with plain text version if visible
        if (_isPasswordVisible)
        {
            // Detaching around the write keeps PasswordTextBox_TextChanged from firing and copying
            // the same text straight back.
            PasswordTextBox.TextChanged -= PasswordTextBox_TextChanged;
            PasswordTextBox.Text = PasswordBox.Password;
            PasswordTextBox.TextChanged += PasswordTextBox_TextChanged;
        }
    }

    private void PasswordTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        // Update ViewModel
        if (DataContext is ShellLoginViewModel viewModel)
        {
            viewModel.Password = PasswordTextBox.Text;
        }
        
        // Sync with PasswordBox
        if (_isPasswordVisible)
        {
            PasswordBox.PasswordChanged -= PasswordBox_PasswordChanged;
            PasswordBox.Password = PasswordTextBox.Text;
            PasswordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }
    }

    public string Password
    {
        get
        {
            // Reads the box the user currently edits; in hidden mode the text box is not kept up
            // to date until the next toggle.
            return _isPasswordVisible ? PasswordTextBox.Text : PasswordBox.Password;
        }
    }

    private void TogglePasswordButton_MouseEnter(object sender, MouseEventArgs e)
    {
        // Change icon color to darker gray on hover
        var eyeOpenIcon = FindName("EyeOpenIcon") as Path;
        var eyeClosedIcon = FindName("EyeClosedIcon") as Grid;
        // TryFindResource returns null when the key is not found, and then the icon colors are
        // left untouched.
        var hoverBrush = TryFindResource("IconHoverGray") as Brush;
        
        if (hoverBrush == null) return;
        
        if (eyeOpenIcon != null) 
        {
            eyeOpenIcon.Fill = hoverBrush;
        }
        
        if (eyeClosedIcon != null)
        {
            // The closed-eye Grid holds shapes: Path children take the brush as Fill, Line
            // children as Stroke, and other children are skipped.
            foreach (var child in eyeClosedIcon.Children)
            {
                if (child is Path path)
                {
                    path.Fill = hoverBrush;
                }
                else if (child is Line line)
                {
                    line.Stroke = hoverBrush;
                }
            }
        }
    }

    private void TogglePasswordButton_MouseLeave(object sender, MouseEventArgs e)
    {
        // Reset icon color to original gray
        var eyeOpenIcon = FindName("EyeOpenIcon") as Path;
        var eyeClosedIcon = FindName("EyeClosedIcon") as Grid;
        // Same walk as the hover handler, restoring the IconGray brush.
        var originalBrush = TryFindResource("IconGray") as Brush;
        
        if (originalBrush == null) return;
        
        if (eyeOpenIcon != null)
        {
            eyeOpenIcon.Fill = originalBrush;
        }
        
        if (eyeClosedIcon != null)
        {
            foreach (var child in eyeClosedIcon.Children)
            {
                if (child is Path path)
                {
                    path.Fill = originalBrush;
                }
                else if (child is Line line)
                {
                    line.Stroke = originalBrush;
                }
            }
        }
    }
}
