/*
 * Code-behind that loads the tab's markup and drives one popup date picker. Clicking the icon
 * opens the popup, and any change to the calendar's selection closes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Tabs
{
    public partial class AttendanceTabView : UserControl
    {
        public AttendanceTabView()
        {
            InitializeComponent();
        }

        // ── Filter Date Picker ─────────────────────────────────────
        private void AttFilterDateIcon_Click(object sender, RoutedEventArgs e)
        {
            AttFilterDatePopup.IsOpen = true;
        }

        private void AttFilterDateCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            AttFilterDatePopup.IsOpen = false;
        }
    }
}
