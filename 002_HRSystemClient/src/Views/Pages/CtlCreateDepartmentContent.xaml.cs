/*
 * Code-behind for the create-department form: when the name or head field loses focus, it tells
 * the EmployeeDepartmentsViewModel in the DataContext that the field was touched.
 */
using System.Windows.Controls;
using HRSystem.Client.ViewModels.Pages.Employee;

namespace HRSystem.Client.Views.Pages;

public partial class CtlCreateDepartmentContent : UserControl
{
    public CtlCreateDepartmentContent()
    {
        InitializeComponent();
    }

    private void NewDeptName_LostFocus(object sender, System.Windows.RoutedEventArgs e)
    {
        // A null or any other DataContext type makes the handler do nothing.
        if (DataContext is EmployeeDepartmentsViewModel vm)
            vm.MarkNewDeptNameTouched();
    }

    private void NewDeptHead_LostFocus(object sender, System.Windows.RoutedEventArgs e)
    {
        if (DataContext is EmployeeDepartmentsViewModel vm)
            vm.MarkNewDeptHeadTouched();
    }
}
