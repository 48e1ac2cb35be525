/*
 * Lets the user pick a logo image through a file dialog, opened from a button or by clicking the
 * upload area, shows it in a preview and can clear it again. Loading a file swaps the placeholder
 * for the preview container, and clearing swaps them back. Hovering the preview fades a clear
 * overlay in and out. The chosen image is kept only in LogoPreview.Source; nothing here hands it
 * on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace HRSystem.Client.Views.CreateCompany;

/// <summary>
/// Interaction logic for CtlCompanyProfile.xaml
/// </summary>
public partial class CtlCompanyProfile : UserControl
{
    public CtlCompanyProfile()
    {
        InitializeComponent();
    }

    private void ChangeLogo_Click(object sender, RoutedEventArgs e)
    {
        BrowseAndSetLogo();
    }

    private void UploadArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        BrowseAndSetLogo();
    }

    private void BrowseAndSetLogo()
    {
        var dialog = new OpenFileDialog
        {
            Title = "Select Company Logo",
            Filter = "Image Files|*.png;*.jpg;*.jpeg;*.svg;*.bmp|All Files|*.*"
        };

        if (dialog.ShowDialog() == true)
        {
            var bitmap = new BitmapImage();
            try
            {
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(dialog.FileName, UriKind.Absolute);
                // OnLoad reads the whole file during EndInit and releases it, which also makes
                // decode failures surface inside this try.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
            }
            catch (Exception)
            {
                // On failure the earlier preview and visibility states are left as they were.
                MessageBox.Show("The selected file could not be loaded as an image.", "Select Company Logo",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            LogoPreview.Source = bitmap;

            LogoPreviewContainer.Visibility = Visibility.Visible;
            UploadPlaceholder.Visibility = Visibility.Collapsed;
        }
    }

    private void ClearLogo_Click(object sender, RoutedEventArgs e)
    {
        LogoPreview.Source = null;
        LogoPreviewContainer.Visibility = Visibility.Collapsed;
        UploadPlaceholder.Visibility = Visibility.Visible;
    }

    private void LogoPreviewContainer_MouseEnter(object sender, MouseEventArgs e)
    {
        // Only a target value is given, so the fade starts from the current opacity; moving in and
        // out quickly reverses it mid-way without a jump.
        var fadeIn = new DoubleAnimation(1, TimeSpan.FromMilliseconds(150));
        ClearOverlay.BeginAnimation(OpacityProperty, fadeIn);
    }

    private void LogoPreviewContainer_MouseLeave(object sender, MouseEventArgs e)
    {
        var fadeOut = new DoubleAnimation(0, TimeSpan.FromMilliseconds(150));
        ClearOverlay.BeginAnimation(OpacityProperty, fadeOut);
    }
}
