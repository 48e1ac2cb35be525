/*
 * WPF user control whose only code-behind is a constructor that loads its XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Payroll
{
    public partial class PayrollReportsTabView : UserControl
    {
        public PayrollReportsTabView()
        {
            InitializeComponent();
        }
    }
}
