/*
 * Code-behind for the calendar page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages;

public partial class CalendarPage : UserControl
{
    public CalendarPage()
    {
        InitializeComponent();
    }
}
