/*
 * Declares back and forward navigation over BaseViewModel steps. The interface extends
 * INotifyPropertyChanged so bindings can follow CurrentStep, CanGoBack and CanGoForward. PageKey
 * lists the app's pages.
 */
using System.ComponentModel;

namespace HRSystem.Client.ViewModels.Navigation;

public interface IPageNavigator : INotifyPropertyChanged
{
    BaseViewModel? CurrentStep { get; }
    bool CanGoBack { get; }
    bool CanGoForward { get; }
    void NavigateTo(BaseViewModel step);
    void GoBack();
    void GoForward();
    void ClearHistory();
}

public enum PageKey
{
    Dashboard,
    Employee,
    Attendance,
    Leaves,
    Recruitment,
    Performance,
    Payroll,
    Documents,
    Calendar,
    Reports,
    Roles,
    Notifications,
    Settings,
    WorkShifts,
    EmployeeProfile,
    EmployeeAttendance,
    MyProfile
}
