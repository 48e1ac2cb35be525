/*
 * Code-behind for the create-event form with two date popups, start and end: clicking a calendar
 * icon opens its popup, and changing that calendar's selection closes it.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages;

public partial class CtlCreateEventContent : UserControl
{
    public CtlCreateEventContent()
    {
        InitializeComponent();
    }

    private void StartDateCalendarIcon_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        StartDateCalendarPopup.IsOpen = true;
    }

    private void StartDateCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
    {
        // The popup closes on any change to the selected dates, so choosing one date finishes the
        // picker.
        StartDateCalendarPopup.IsOpen = false;
    }

    private void EndDateCalendarIcon_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        EndDateCalendarPopup.IsOpen = true;
    }

    private void EndDateCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
    {
        EndDateCalendarPopup.IsOpen = false;
    }
}
