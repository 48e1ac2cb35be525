/*
 * Code-behind whose constructor only builds the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Tabs
{
    public partial class EmployeeAttendanceTabView : UserControl
    {
        public EmployeeAttendanceTabView()
        {
            InitializeComponent();
        }
    }
}
