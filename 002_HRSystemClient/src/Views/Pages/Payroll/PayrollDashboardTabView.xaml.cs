/*
 * WPF user control whose code-behind holds only a constructor that loads its XAML markup.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Payroll
{
    public partial class PayrollDashboardTabView : UserControl
    {
        public PayrollDashboardTabView()
        {
            InitializeComponent();
        }
    }
}
