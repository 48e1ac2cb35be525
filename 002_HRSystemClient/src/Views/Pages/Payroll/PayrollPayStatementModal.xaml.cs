/*
 * WPF user control; the constructor loads the XAML layout and adds no other behaviour.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Payroll
{
    public partial class PayrollPayStatementModal : UserControl
    {
        public PayrollPayStatementModal() => InitializeComponent();
    }
}
