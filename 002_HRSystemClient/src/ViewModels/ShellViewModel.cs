/*
 * Builds the signed-in shell from the session: the user's email and first role, plus a sidebar
 * filtered by plan and permission. It then opens the first allowed page. Pages reach it only
 * through WeakReferenceMessenger messages, which open pages, side drawers, the welcome modal and
 * the error and confirm-employee dialogs. NavigateTo is the single place that resolves a page view
 * model from the service provider, closes any drawer and marks the active sidebar item. Session
 * expiry unhooks the messenger and event handlers registered in the constructor.
 */
using System.Net.Http;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Client.Helpers;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using HRSystem.Client.ViewModels.Notifications;
using HRSystem.Client.ViewModels.Pages;
using HRSystem.Client.ViewModels.Pages.Attendance;
using Microsoft.Extensions.DependencyInjection;

namespace HRSystem.Client.ViewModels;

/// <summary>
/// The signed-in shell: the sidebar's pages the user's permissions and plan allow, the page host,
/// the side drawer, the welcome modal and the shell dialogs, driven by the messages the pages send.
/// </summary>
public partial class ShellViewModel : ObservableObject
{
    /// <summary>
    /// Resolves page and form view models on demand in NavigateTo and OpenEventDrawerAsync.
    /// </summary>
    private readonly IServiceProvider _services;
    private readonly ISessionManager _sessionManager;
    private readonly INotificationInboxService _inbox;

    /// <summary>Sidebar pages in order: page, label key, module for the plan check, permission.</summary>
    private static readonly (PageKey Page, string LabelKey, string? Module, string Permission)[] Pages =
    [
        (PageKey.Dashboard, "Nav_Dashboard", "Dashboard", "Dashboard.View"),
        (PageKey.Employee, "Nav_Employees", "Employees", "Employees.View"),
        (PageKey.Attendance, "Nav_Attendance", "Attendance", "Attendance.View"),
        (PageKey.Leaves, "Nav_Leaves", "Leaves", "Leaves.View"),
        (PageKey.Recruitment, "Nav_Recruitment", "Recruitment", "Recruitment.View"),
        (PageKey.Performance, "Nav_Performance", "Performance", "Performance.View"),
        (PageKey.Payroll, "Nav_Payroll", "Payroll", "Payroll.View"),
        (PageKey.Documents, "Nav_Documents", "Documents", "Documents.View"),
        (PageKey.Calendar, "Nav_Calendar", "Events", "Events.View"),
        (PageKey.WorkShifts, "Nav_WorkShifts", "WorkShifts", "WorkShifts.View"),
        (PageKey.Reports, "Nav_Reports", "Reports", "Reports.View"),
        (PageKey.Roles, "Nav_Roles", null, "Roles.View"),
        (PageKey.Notifications, "Nav_Notifications", null, ""),
        (PageKey.Settings, "Nav_Settings", "Settings", "Settings.View"),
        (PageKey.MyProfile, "Nav_MyProfile", null, ""),
    ];

    public ShellViewModel(
        IServiceProvider services,
        ISessionManager sessionManager,
        INotificationInboxService inbox,
        NotificationCenterViewModel notificationCenter)
    {
        _services = services;
        _sessionManager = sessionManager;
        _inbox = inbox;
        NotificationCenter = notificationCenter;

        var user = sessionManager.CurrentUser;
        UserEmail = user?.Email ?? string.Empty;
        // Only the first role is shown, localized. A user with no roles, or no current user, shows
        // an empty role.
        UserRole = user?.Roles.FirstOrDefault() is { } role ? SystemRoleTabViewModel.LocalizeRoleName(role) : string.Empty;
        foreach (var (page, labelKey, module, permission) in Pages)
        {
            // A null module skips the plan check, so Roles, Notifications and My profile depend on
            // permission alone.
            if (module is not null && !PlanHelper.IsModuleAllowed(sessionManager.CurrentPlanFeatures, module))
                continue;
            // An empty permission skips the permission check, so Notifications and My profile are
            // always listed.
            if (permission.Length > 0 && !PermissionHelper.HasPermission(user, permission))
                continue;
            // Each item keeps its label key so OnLanguageChanged can re-read the label later.
            NavItems.Add(new NavItem { PageKey = page, LabelKey = labelKey, RequiredPermission = permission, Label = Res(labelKey) });
        }

        var messenger = WeakReferenceMessenger.Default;
        // Handlers use the recipient argument r rather than this, so the lambdas capture nothing
        // and the weak messenger does not keep the shell alive.
        messenger.Register<ShellViewModel, NavigateToPageMessage>(this, (r, m) => r.NavigateTo(m.PageKey));
        // Async handlers are started and not awaited, so the send returns before the page has
        // loaded.
        messenger.Register<ShellViewModel, NavigateToEmployeeProfileMessage>(this, (r, m) => _ = r.OpenEmployeeProfileAsync(m.EmployeeId));
        messenger.Register<ShellViewModel, NavigateToEmployeeAttendanceMessage>(this, (r, m) => _ = r.OpenEmployeeAttendanceAsync(m.EmployeeId));
        messenger.Register<ShellViewModel, OpenCreateDeptDrawerMessage>(this, (r, m) => _ = r.OpenDeptDrawerAsync(m));
        messenger.Register<ShellViewModel, OpenCreatePositionDrawerMessage>(this, (r, m) => _ = r.OpenPositionDrawerAsync(m));
        messenger.Register<ShellViewModel, OpenCreateEventDrawerMessage>(this, (r, m) => _ = r.OpenEventDrawerAsync(m));
        // All three close messages end in the same CloseDrawer, whichever drawer is open.
        messenger.Register<ShellViewModel, CloseCreateDeptDrawerMessage>(this, (r, _) => r.CloseDrawer());
        messenger.Register<ShellViewModel, CloseCreatePositionDrawerMessage>(this, (r, _) => r.CloseDrawer());
        messenger.Register<ShellViewModel, CloseCreateEventDrawerMessage>(this, (r, _) => r.CloseDrawer());
        messenger.Register<ShellViewModel, ShowErrorDialogMessage>(this, (r, m) => r.ShowErrorDialog(m));
        messenger.Register<ShellViewModel, ShowConfirmDialogMessage>(this, (r, m) => r.ShowConfirmEmployee(m));
        messenger.Register<ShellViewModel, WelcomeMessage>(this, (r, _) => r.IsWelcomeVisible = true);
        // Any notifications change re-reads the unread count from the inbox service instead of
        // adjusting it locally.
        messenger.Register<ShellViewModel, NotificationsChangedMessage>(this, (r, m) => _ = r.RefreshUnreadCountAsync());

        // A signed-out shell stops listening, so a later shell alone answers the pages' messages.
        sessionManager.SessionExpired += OnSessionExpired;
        LocalizationManager.LanguageChanged += OnLanguageChanged;

        // Falls back to My profile when no sidebar page is allowed.
        NavigateTo(NavItems.FirstOrDefault()?.PageKey ?? PageKey.MyProfile);
        _ = RefreshUnreadCountAsync();
    }

    public ObservableCollection<NavItem> NavItems { get; } = [];

    public NotificationCenterViewModel NotificationCenter { get; }

    public string UserEmail { get; }

    public string UserRole { get; }

    [ObservableProperty] private object? _currentPage;
    [ObservableProperty] private PageKey _currentPageKey;
    [ObservableProperty] private int _unreadNotificationCount;
    [ObservableProperty] private bool _isWelcomeVisible;

    [ObservableProperty] private object? _drawerContent;
    [ObservableProperty] private bool _isDrawerOpen;

    [ObservableProperty] private bool _isErrorDialogOpen;
    [ObservableProperty] private string _errorDialogTitle = string.Empty;
    [ObservableProperty] private string _errorDialogMessage = string.Empty;

    [ObservableProperty] private bool _isConfirmEmployeeOpen;
    [ObservableProperty] private string _confirmEmployeeName = string.Empty;
    [ObservableProperty] private string _confirmEmployeeEmail = string.Empty;
    /// <summary>
    /// Defaults to sending the invitation, and ShowConfirmEmployee resets it to true each time the
    /// dialog opens.
    /// </summary>
    [ObservableProperty] private bool _sendInvitationEmail = true;

    [RelayCommand]
    private void Navigate(NavItem? item)
    {
        // A null item does nothing.
        if (item is not null)
            NavigateTo(item.PageKey);
    }

    [RelayCommand]
    private void NavigateToPage(PageKey page) => NavigateTo(page);

    /// <summary>Opens the employee page and starts its add-employee wizard.</summary>
    [RelayCommand]
    private void AddEmployee()
    {
        NavigateTo(PageKey.Employee);
        // Sent after NavigateTo has already made the employee page current.
        WeakReferenceMessenger.Default.Send(new StartAddEmployeeMessage());
    }

    [RelayCommand]
    private void CloseWelcome() => IsWelcomeVisible = false;

    [RelayCommand]
    private void CloseErrorDialog() => IsErrorDialogOpen = false;

    [RelayCommand]
    private void ConfirmEmployee()
    {
        // The dialog closes first, then the invitation choice goes out with
        // EmployeeConfirmedMessage.
        IsConfirmEmployeeOpen = false;
        WeakReferenceMessenger.Default.Send(new EmployeeConfirmedMessage(SendInvitationEmail));
    }

    [RelayCommand]
    private void CancelConfirmEmployee() => IsConfirmEmployeeOpen = false;

    [RelayCommand]
    private void CloseDrawer()
    {
        IsDrawerOpen = false;
        // Clearing the content as well as the flag leaves no old form bound after closing.
        DrawerContent = null;
    }

    [RelayCommand]
    private async Task LogoutAsync() => await _sessionManager.LogoutAsync();

    private void NavigateTo(PageKey page)
    {
        // Any open drawer is closed before the page changes, because the department and position
        // drawers show the employee page's own view models.
        CloseDrawer();
        CurrentPageKey = page;
        // Each key maps to its view model from the service provider, and whether a page is kept
        // between visits depends on its registration. Any key not listed, including MyProfile,
        // yields MyProfileViewModel.
        CurrentPage = page switch
        {
            PageKey.Dashboard => _services.GetRequiredService<DashboardViewModel>(),
            PageKey.Employee => _services.GetRequiredService<EmployeeViewModel>(),
            PageKey.Attendance => _services.GetRequiredService<AttendanceViewModel>(),
            PageKey.Leaves => _services.GetRequiredService<LeavesViewModel>(),
            PageKey.Recruitment => _services.GetRequiredService<RecruitmentViewModel>(),
            PageKey.Performance => _services.GetRequiredService<PerformanceViewModel>(),
            PageKey.Payroll => _services.GetRequiredService<PayrollViewModel>(),
            PageKey.Documents => _services.GetRequiredService<DocumentsViewModel>(),
            PageKey.Calendar => _services.GetRequiredService<CalendarViewModel>(),
            PageKey.Reports => _services.GetRequiredService<ReportsViewModel>(),
            PageKey.Roles => _services.GetRequiredService<RoleManagementViewModel>(),
            PageKey.Notifications => _services.GetRequiredService<NotificationsViewModel>(),
            PageKey.Settings => _services.GetRequiredService<SettingsViewModel>(),
            PageKey.WorkShifts => _services.GetRequiredService<WorkShiftsViewModel>(),
            PageKey.EmployeeProfile => _services.GetRequiredService<EmployeeProfileViewModel>(),
            PageKey.EmployeeAttendance => _services.GetRequiredService<EmployeeAttendanceViewModel>(),
            _ => _services.GetRequiredService<MyProfileViewModel>(),
        };
        // Detail pages such as EmployeeProfile have no sidebar item, so navigating there leaves
        // every item inactive.
        foreach (var item in NavItems)
            item.IsActive = item.PageKey == page;
    }

    private async Task OpenEmployeeProfileAsync(Guid employeeId)
    {
        NavigateTo(PageKey.EmployeeProfile);
        // NavigateTo set CurrentPage synchronously, so this check only confirms the resolved view
        // model before loading the employee.
        if (CurrentPage is EmployeeProfileViewModel profile)
            await profile.LoadEmployeeAsync(employeeId);
    }

    private async Task OpenEmployeeAttendanceAsync(Guid employeeId)
    {
        NavigateTo(PageKey.EmployeeAttendance);
        if (CurrentPage is EmployeeAttendanceViewModel attendance)
            await attendance.LoadAsync(employeeId);
    }

    private async Task OpenDeptDrawerAsync(OpenCreateDeptDrawerMessage message)
    {
        // Department and position drawers open only over the employee page, and the message is
        // ignored anywhere else.
        if (CurrentPage is not EmployeeViewModel page) return;
        DrawerContent = page.Departments;
        // The drawer opens before the load, so it is visible while the department data arrives.
        IsDrawerOpen = true;
        await page.Departments.OpenDeptDrawerAsync(message.DepartmentId, message.IsViewOnly);
    }

    private async Task OpenPositionDrawerAsync(OpenCreatePositionDrawerMessage message)
    {
        if (CurrentPage is not EmployeeViewModel page) return;
        DrawerContent = page.Positions;
        IsDrawerOpen = true;
        await page.Positions.OpenPositionDrawerAsync(message.PositionId, message.IsViewOnly);
    }

    private async Task OpenEventDrawerAsync(OpenCreateEventDrawerMessage message)
    {
        // Unlike the department and position drawers, the event form opens over any page.
        var form = _services.GetRequiredService<CreateEventViewModel>();
        // A date from the message presets both start and end, so a clicked day gives a one-day
        // event. An event id then loads the existing event for editing.
        if (message.Date is { } date)
        {
            form.StartDate = date;
            form.EndDate = date;
        }
        DrawerContent = form;
        IsDrawerOpen = true;
        if (message.EventId is { } eventId)
            await form.LoadForEditAsync(eventId);
    }

    private void ShowErrorDialog(ShowErrorDialogMessage message)
    {
        ErrorDialogTitle = message.Title;
        ErrorDialogMessage = message.Message;
        IsErrorDialogOpen = true;
    }

    private void ShowConfirmEmployee(ShowConfirmDialogMessage message)
    {
        ConfirmEmployeeName = message.FullName;
        ConfirmEmployeeEmail = message.WorkEmail;
        SendInvitationEmail = true;
        IsConfirmEmployeeOpen = true;
    }

    private async Task RefreshUnreadCountAsync()
    {
        try
        {
            // API, HTTP and tenant failures silently keep the previous count. Any other exception
            // is not caught here.
            UnreadNotificationCount = await _inbox.GetUnreadCountAsync();
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
        }
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // Relabels sidebar items in place from their stored keys. The email and role text set in
        // the constructor are not refreshed.
        foreach (var item in NavItems)
            item.Label = Res(item.LabelKey);
    }

    private void OnSessionExpired(object? sender, EventArgs e)
    {
        // Each handler is removed, this one included, so a later expiry event does nothing on this
        // shell.
        _sessionManager.SessionExpired -= OnSessionExpired;
        LocalizationManager.LanguageChanged -= OnLanguageChanged;
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    /// <summary>
    /// Returns the key itself when no string resource matches, so a missing label shows its key.
    /// </summary>
    private static string Res(string key) => System.Windows.Application.Current?.Resources[key] as string ?? key;
}
