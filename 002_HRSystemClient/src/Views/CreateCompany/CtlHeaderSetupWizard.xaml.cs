/*
 * Header control whose slider value becomes a font size level applied through FontSizeManager.
 */
using System.Windows;
using System.Windows.Controls;
using HRSystem.Client.Services;

namespace HRSystem.Client.Views.CreateCompany;

public partial class CtlHeaderSetupWizard : UserControl
{
    public CtlHeaderSetupWizard()
    {
        InitializeComponent();
    }

    private void FontSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // The value is truncated to int, so 1.7 gives Medium, and anything outside 0–2 falls back
        // to Small.
        FontSizeLevel level = (int)e.NewValue switch
        {
            0 => FontSizeLevel.Small,
            1 => FontSizeLevel.Medium,
            2 => FontSizeLevel.Large,
            _ => FontSizeLevel.Small
        };

        FontSizeManager.SetFontSize(level);
    }
}
