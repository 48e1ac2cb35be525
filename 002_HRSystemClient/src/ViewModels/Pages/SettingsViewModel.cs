/*
 * Hosts the settings page: it builds one child view model per tab from the injected services,
 * loads them all at once, and tracks which tab is shown. Tabs 2, 3 and 5 depend on the current
 * user's permissions. Those checks decide both whether the tab's data is loaded and whether
 * SelectTab may switch to it. PermissionCheckItem is a small observable row that pairs a
 * permission key and action with a selectable flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages;

public partial class PermissionCheckItem : ObservableObject
{
    public Guid Id { get; set; }
    [ObservableProperty]
    private bool _isSelected;
    public string PermissionKey { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}

public partial class SettingsViewModel : ObservableObject, IRefreshable
{
    /// <summary>
    /// Each change also raises change events for all seven IsTabNActive flags, so every tab button
    /// re-checks its active state.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTab0Active))]
    [NotifyPropertyChangedFor(nameof(IsTab1Active))]
    [NotifyPropertyChangedFor(nameof(IsTab2Active))]
    [NotifyPropertyChangedFor(nameof(IsTab3Active))]
    [NotifyPropertyChangedFor(nameof(IsTab4Active))]
    [NotifyPropertyChangedFor(nameof(IsTab5Active))]
    [NotifyPropertyChangedFor(nameof(IsTab6Active))]
    private int _selectedTabIndex;

    public bool IsTab0Active => SelectedTabIndex == 0;
    public bool IsTab1Active => SelectedTabIndex == 1;
    public bool IsTab2Active => SelectedTabIndex == 2;
    public bool IsTab3Active => SelectedTabIndex == 3;
    public bool IsTab4Active => SelectedTabIndex == 4;
    public bool IsTab5Active => SelectedTabIndex == 5;
    public bool IsTab6Active => SelectedTabIndex == 6;

    public GeneralSettingsTabViewModel General { get; }
    public SecuritySettingsTabViewModel Security { get; }
    public NotificationSettingsTabViewModel Notifications { get; }
    public AuditLogsTabViewModel AuditLogs { get; }
    public SystemRoleTabViewModel SystemRole { get; }
    public HRSystem.Client.ViewModels.Pages.Settings.AssignRoleTabViewModel AssignRoles { get; }
    public AppearanceSettingsTabViewModel Appearance { get; }

    private readonly ISessionManager _sessionManager;
    /// <summary>
    /// These permission flags are worked out again on each read from the session's current user,
    /// and no change notification is raised for them.
    /// </summary>
    public bool CanViewAssignRoles => AssignRoles.CanView;
    public bool CanViewSystemRoles => Helpers.PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Roles", "View");
    public bool CanViewAuditLogs   => Helpers.PermissionHelper.HasPermission(_sessionManager.CurrentUser, "AuditLogs", "View");

    public SettingsViewModel(
        ISettingsService settingsService,
        IFileUploadService fileUploadService,
        IFileDialogService fileDialogService,
        IAuditLogService auditLogService,
        IRoleManagementService roleService,
        IUserManagementService userService,
        INotificationService notifications,
        ISessionManager sessionManager,
        ICsvExportService csvExport,
        AppConfiguration configuration,
        IBackupClient backupClient,
        IStandaloneSetupClient setupClient,
        IConnectionModeService connectionModeService,
        ICompanyTimeService companyTime)
    {

        General = new GeneralSettingsTabViewModel(settingsService, fileUploadService, fileDialogService, notifications, connectionModeService, companyTime,
            sessionManager);
        Security = new SecuritySettingsTabViewModel(settingsService, notifications, sessionManager, configuration, backupClient, setupClient);
        Notifications = new NotificationSettingsTabViewModel(settingsService, notifications, configuration, sessionManager);
        AuditLogs = new AuditLogsTabViewModel(auditLogService, csvExport, notifications);
        SystemRole = new SystemRoleTabViewModel(roleService, notifications, sessionManager);
        AssignRoles = new HRSystem.Client.ViewModels.Pages.Settings.AssignRoleTabViewModel(userService, roleService, notifications, sessionManager);
        Appearance = new AppearanceSettingsTabViewModel();
        // Must be assigned before LoadAsync runs below, because the permission checks inside it
        // dereference _sessionManager.
        _sessionManager = sessionManager;
        // The load is started without being awaited. Since each load is wrapped by SafeLoadAsync,
        // no exception escapes from this discarded task.
        _ = LoadAsync();
    }

    public async Task RefreshAsync() => await LoadAsync();

    private async Task LoadAsync()
    {
        // Each tab loads independently — a failure in one must
        // never prevent the others from loading.
        var tasks = new List<Task>
        {
            SafeLoadAsync(General.LoadAsync, "general settings"),
            SafeLoadAsync(Security.LoadAsync, "security settings"),
            SafeLoadAsync(Notifications.LoadAsync, "notification settings"),
            SafeLoadAsync(Appearance.LoadAsync, "appearance settings"),
        };

        // These loads are added only if the permission holds at the moment of loading. A tab the
        // user cannot view never fetches its data.
        if (CanViewAuditLogs)  tasks.Add(SafeLoadAsync(AuditLogs.LoadAsync,  "audit logs"));
        if (CanViewSystemRoles) tasks.Add(SafeLoadAsync(SystemRole.LoadAsync, "system roles"));
        if (CanViewAssignRoles) tasks.Add(SafeLoadAsync(AssignRoles.LoadAsync, "employee roles"));

        // The loads run concurrently. WhenAll finishes once the slowest one does, and it does not
        // fault because SafeLoadAsync absorbs every failure.
        await Task.WhenAll(tasks);
    }

    private static async Task SafeLoadAsync(Func<Task> load, string label)
    {
        // Any exception is caught, including one thrown synchronously by load before it returns a
        // task, so the returned task always completes successfully.
        try { await load(); } catch { }
    }

    [RelayCommand]
    private void SelectTab(string? idx)
    {
        // For example, "5" parses to 5 and is applied only when CanViewAuditLogs is true. Null or
        // "abc" returns with the tab unchanged.
        if (!int.TryParse(idx, out var tab)) return;
        if (!IsTabAllowed(tab)) return;
        SelectedTabIndex = tab;
    }

    /// <summary>
    /// Indexes outside 0 to 6 fall to the default and are rejected.
    /// </summary>
    private bool IsTabAllowed(int tab) => tab switch
    {
        0 or 1 or 4 or 6 => true,   // always visible
        2 => CanViewSystemRoles,
        3 => CanViewAssignRoles,
        5 => CanViewAuditLogs,
        _ => false
    };

    [RelayCommand]
    private async Task SaveChangesAsync()
    {
        // Only the General tab is saved by this command. Other tabs are not touched here.
        await General.SaveAsync();
    }
}
