using System.Windows.Controls;

namespace HRSystem.Client.Views.CreateCompany;

/// <summary>
/// Interaction logic for CtlFinish.xaml
/// </summary>
public partial class CtlFinish : UserControl
{
    /// <summary>
    /// Only loads its XAML; the screen has no code-behind logic.
    /// </summary>
    public CtlFinish()
    {
        InitializeComponent();
    }
}
