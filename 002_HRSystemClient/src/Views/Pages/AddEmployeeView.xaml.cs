/*
 * Code-behind for the add-employee page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages;

public partial class AddEmployeeView : UserControl
{
    public AddEmployeeView()
    {
        InitializeComponent();
    }
}
