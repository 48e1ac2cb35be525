/*
 * Code-behind for the attendance logs tab: clicking the date icon opens a calendar popup, and
 * picking a date closes it again.
 */
using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Tabs;

public partial class AttendanceLogsTabView : UserControl
{
    public AttendanceLogsTabView()
    {
        InitializeComponent();
    }

    private void LogsFilterDateIcon_Click(object sender, RoutedEventArgs e)
    {
        LogsFilterDatePopup.IsOpen = true;
    }

    private void LogsFilterDateCalendar_SelectedDatesChanged(object? sender, SelectionChangedEventArgs e)
    {
        LogsFilterDatePopup.IsOpen = false;
    }
}
