/*
 * Code-behind that loads the tab's markup and runs two separate popup date pickers. Each picker
 * opens when its icon is clicked and closes from its calendar's selection-changed handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Tabs
{
    public partial class ExceptionsTabView : UserControl
    {
        public ExceptionsTabView()
        {
            InitializeComponent();
        }

        // ── Detect Exceptions Date Picker ─────────────────────────
        private void DetectDateCalendarIcon_Click(object sender, RoutedEventArgs e)
        {
            DetectDateCalendarPopup.IsOpen = true;
        }

        private void DetectDateCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Closes only once a date is actually selected, so a selection change that leaves no
            // date, such as clearing it, keeps the popup open.
            if (DetectDateCalendar.SelectedDate.HasValue)
                DetectDateCalendarPopup.IsOpen = false;
        }

        // ── Exceptions Filter Date Picker ─────────────────────────
        private void ExceptionsFilterDateIcon_Click(object sender, RoutedEventArgs e)
        {
            ExceptionsFilterDatePopup.IsOpen = true;
        }

        private void ExceptionsFilterDateCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            ExceptionsFilterDatePopup.IsOpen = false;
        }
    }
}
