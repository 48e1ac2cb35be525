/*
 * Splash content view; its code-behind only loads the XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views;

public partial class SplashView : UserControl
{
    public SplashView()
    {
        InitializeComponent();
    }
}
