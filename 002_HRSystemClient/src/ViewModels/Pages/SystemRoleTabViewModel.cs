/*
 * Loads every role from the role service into Roles and expands each role's flat permission
 * strings into one row per module of the plan's role matrix. Those rows are re-localized when the
 * language changes. The static helpers turn role and module names into resource keys and fall back
 * to given text when no string resource matches, so the shell and the other role views share one
 * naming scheme.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using HRSystem.Client.Helpers;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>
/// The settings tab listing the roles with their permissions, and the localized role and module
/// names the other role views share.
/// </summary>
public partial class SystemRoleTabViewModel : ObservableObject
{
    private readonly IRoleManagementService _roleService;
    private readonly INotificationService _notifications;
    private readonly ISessionManager _sessionManager;

    public SystemRoleTabViewModel(IRoleManagementService roleService, INotificationService notifications, ISessionManager sessionManager)
    {
        _roleService = roleService;
        _notifications = notifications;
        _sessionManager = sessionManager;
        // Each loaded role re-reads its localized texts in place, so a language switch needs no
        // reload.
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            foreach (var role in Roles) role.RefreshLocalized();
        };
    }

    public ObservableCollection<RoleItem> Roles { get; } = [];

    [ObservableProperty] private bool _isLoading;

    /// <summary>
    /// Editing needs both the Roles/Update permission and a plan that allows role editing, and
    /// either one missing turns it off.
    /// </summary>
    public bool CanEditRoles =>
        PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Roles", "Update")
        && PlanHelper.CanEditRoles(_sessionManager.CurrentPlanFeatures);

    public async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            // A null reply counts as no roles. The list is cleared only after the fetch returns,
            // so a failed fetch keeps the previous rows.
            var roles = await _roleService.GetAllRolesAsync() ?? [];
            Roles.Clear();
            foreach (var dto in roles)
            {
                var role = new RoleItem
                {
                    Id = dto.Id,
                    RawName = dto.Name,
                    RawDescription = dto.Description ?? string.Empty,
                    IsSystemRole = dto.IsSystemRole,
                    BackendPermissions = dto.Permissions
                };
                foreach (var module in HRSystem.Application.Common.PlanFeatures.RoleMatrixModules)
                {
                    // Matching ignores case. For module Leaves, Edit is set by "Leaves.Update" or
                    // "leaves.update", because the Edit column reads the Update action.
                    bool Has(string action) => dto.Permissions.Contains($"{module}.{action}", StringComparer.OrdinalIgnoreCase);
                    role.Permissions.Add(new ModulePermission
                    {
                        Module = module,
                        View = Has("View"),
                        Create = Has("Create"),
                        Edit = Has("Update"),
                        Delete = Has("Delete"),
                        Approve = Has("Approve")
                    });
                }
                Roles.Add(role);
            }
        }
        catch (ApiException)
        {
        }
        catch (Exception ex)
        {
            // An ApiException shows nothing here, while any other failure is reported under the
            // localized Roles page title.
            _notifications.ShowError(Res("Nav_Roles"), ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>"System Administrator" reads Role_SystemAdministrator; an unknown role keeps its name.</summary>
    public static string LocalizeRoleName(string name) =>
        ResOr("Role_" + Compact(name), name);

    /// <summary>
    /// A role named "HR Manager" reads RoleDesc_HRManager and otherwise keeps the stored
    /// description.
    /// </summary>
    public static string LocalizeRoleDescription(string name, string description) =>
        ResOr("RoleDesc_" + Compact(name), description);

    public static string GetModuleLabel(string module) => ResOr("Module_" + module, module);

    /// <summary>
    /// There is no fallback text, so a module without a ModuleDesc_ resource gets an empty
    /// description.
    /// </summary>
    public static string GetModuleDescription(string module) => ResOr("ModuleDesc_" + module, string.Empty);

    /// <summary>
    /// Only plain spaces are removed, and a null name gives an empty key suffix.
    /// </summary>
    private static string Compact(string? name) => (name ?? string.Empty).Replace(" ", string.Empty);

    private static string Res(string key) => ResOr(key, key);

    /// <summary>
    /// Falls back when no WPF application is running, the key is missing, or the resource is not a
    /// string.
    /// </summary>
    private static string ResOr(string key, string fallback) =>
        System.Windows.Application.Current?.Resources[key] as string ?? fallback;
}
