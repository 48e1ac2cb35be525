/*
 * WPF user control; construction loads its XAML markup, with no other code-behind behaviour.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment;

public partial class RcJobOpeningsTabView : UserControl
{
    public RcJobOpeningsTabView()
    {
        InitializeComponent();
    }
}
