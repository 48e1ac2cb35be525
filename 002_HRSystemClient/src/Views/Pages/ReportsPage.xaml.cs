/*
 * Code-behind for the reports page that only loads its XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages
{
    public partial class ReportsPage : UserControl
    {
        public ReportsPage()
        {
            InitializeComponent();
        }
    }
}
