/*
 * Code-behind for the employee page; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages;

public partial class EmployeePage : UserControl
{
    public EmployeePage()
    {
        InitializeComponent();
    }
}
