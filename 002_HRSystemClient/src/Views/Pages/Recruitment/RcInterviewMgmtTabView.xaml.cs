/*
 * WPF user control whose code-behind only loads its XAML layout in the constructor.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Recruitment;

public partial class RcInterviewMgmtTabView : UserControl
{
    public RcInterviewMgmtTabView()
    {
        InitializeComponent();
    }
}
