/*
 * WPF user control whose constructor does nothing but load its XAML layout at creation.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Payroll
{
    public partial class PayrollAddAdjustmentModal : UserControl
    {
        public PayrollAddAdjustmentModal()
        {
            InitializeComponent();
        }
    }
}
