/*
 * Code-behind for the attendance page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages;

public partial class AttendancePage : UserControl
{
    public AttendancePage()
    {
        InitializeComponent();
    }
}
