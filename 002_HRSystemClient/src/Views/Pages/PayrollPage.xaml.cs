/*
 * Code-behind for the payroll page that only loads its XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages
{
    public partial class PayrollPage : UserControl
    {
        public PayrollPage()
        {
            InitializeComponent();
        }
    }
}
