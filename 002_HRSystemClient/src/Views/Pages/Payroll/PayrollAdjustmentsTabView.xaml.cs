/*
 * WPF user control; construction only loads the XAML layout, with no further code-behind logic.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Payroll
{
    public partial class PayrollAdjustmentsTabView : UserControl
    {
        public PayrollAdjustmentsTabView() => InitializeComponent();
    }
}
