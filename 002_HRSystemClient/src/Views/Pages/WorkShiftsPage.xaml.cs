/*
 * Code-behind for the work shifts page; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages;

public partial class WorkShiftsPage : UserControl
{
    public WorkShiftsPage()
    {
        InitializeComponent();
    }
}
