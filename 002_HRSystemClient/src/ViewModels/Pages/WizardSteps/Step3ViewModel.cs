/*
 * Drives the system-access step of a wizard: it loads roles, picks a role for the new user,
 * resolves that role's permission strings, and from them sets module toggles and a grouped
 * permission list, while also keeping a list of documents picked from disk. Role loading starts
 * when login is turned on or on Reset, and runs through EnsureDefaultRoleAsync, then
 * ApplyDefaultRoleSelectionAsync, then LoadRolePermissionsAsync. A user's role change goes
 * straight to LoadRolePermissionsAsync. Two pieces of shared state coordinate this: a suppression
 * flag stops the code's own role changes from starting a second load, and a version counter
 * discards results from loads that a newer one has overtaken.
 */
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace HRSystem.Client.ViewModels.Pages.WizardSteps
{
    /// <summary>
    /// Step3ViewModel
    /// ──────────────
    /// Handles system access, role selection and role/permission resolution:
    ///
    ///   1. Fetches roles from the employee service
    ///   2. Tries the role's Permissions from the DTO first
    ///   3. Falls back to GetPermissionsByRoleIdAsync when DTO is empty
    ///   4. Filters every string so null/whitespace entries are removed
    ///   5. Populates PermissionsSummary with grouped data
    ///   6. Notifies HasRolePermissions AND PermissionsSummary
    /// </summary>
    public partial class Step3ViewModel : BaseViewModel
    {
        /// <summary>
        /// Second choice when picking a role, after the current selection, and the name kept when
        /// no roles are loaded at all.
        /// </summary>
        private const string DefaultRoleName = "Employee";

        private readonly IEmployeeService _employeeService;
        private readonly IRoleManagementService _roleManagementService;
        /// <summary>
        /// True only while this class itself rewrites UserRoles or SelectedUserRole, so that
        /// OnSelectedUserRoleChanged ignores those changes instead of starting a permission load.
        /// </summary>
        private bool _suppressRoleChange;
        /// <summary>
        /// Set only after a successful fetch and reset on failure, so the next
        /// EnsureDefaultRoleAsync retries the fetch.
        /// </summary>
        private bool _rolesLoaded;
        /// <summary>
        /// Incremented by every permission load. A load that finds a newer value after its await
        /// stops without writing. Example: select A (version 1), then B (version 2); if A's service
        /// call returns last, 1 != 2 and A's result is dropped.
        /// </summary>
        private int _permissionsLoadVersion;

        #region Header

        public override string Title => Res("Wiz_Step3_Title");
        public override string Subtitle => Res("Wiz_Step3_SubtitleVM");
        public override string HelpText => Res("Wiz_Step3_Help");

        // ── Document count text ───────────────────────────────────────────
        public string UploadedDocumentsText => UploadedDocuments.Count switch
        {
            0 => "No files uploaded",
            1 => "1 file uploaded",
            _ => $"{UploadedDocuments.Count} files uploaded"
        };

        public bool HasDocuments => UploadedDocuments.Count > 0;

        #endregion

        #region Collections
        /// <summary>
        /// Null until the first load, and an empty array after a failed one, so readers check for
        /// both.
        /// </summary>
        public IReadOnlyList<RoleDto> RolesForSelect { get; private set; }

        public bool HasRolePermissions => SelectedRolePermissions.Count > 0;

        public ObservableCollection<UploadedFileItem> UploadedDocuments { get; } = [];

        public ObservableCollection<string> UserRoles { get; } = [];

        /// <summary>
        /// Always replaced with a new list, never changed in place, so the generated setter sees a
        /// new reference and raises notices for the two dependent properties.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasRolePermissions))]
        [NotifyPropertyChangedFor(nameof(PermissionsSummary))]
        private List<string> _selectedRolePermissions = [];

        /// <summary>
        /// Pre-grouped data shown in the permissions list.
        /// Populated by LoadRolePermissionsAsync after defensive filtering.
        /// </summary>
        public ObservableCollection<RolePermissionGroup> PermissionsSummary { get; } = [];

        #endregion

        #region Selections

        [ObservableProperty]
        private bool _isSystemLoginEnabled;

        [ObservableProperty]
        private string _officialEmail = string.Empty;

        /// <summary>
        /// The initial value makes the first default selection look for this name before any other.
        /// </summary>
        [ObservableProperty]
        private string _selectedUserRole = "Employee";

        #endregion

        #region Module toggles

        [ObservableProperty]
        private bool _isAttendanceEnabled = false;

        [ObservableProperty]
        private bool _isPayrollEnabled = false;

        [ObservableProperty]
        private bool _isPerformanceEnabled = false;

        [ObservableProperty]
        private bool _isDocumentsEnabled = false;

        [ObservableProperty]
        private bool _isLeavesEnabled = false;

        [ObservableProperty]
        private bool _isRecruitmentEnabled = false;

        [ObservableProperty]
        private bool _isReportsEnabled = false;

        [ObservableProperty]
        private bool _isEventsEnabled = false;

        #endregion

        #region Constructor

        public Step3ViewModel(IEmployeeService employeeService, IRoleManagementService roleManagementService)
        {
            _employeeService          = employeeService;
            _roleManagementService    = roleManagementService;


            // Let the UI notify on count changes
            UploadedDocuments.CollectionChanged += (_, _) =>
            {
                OnPropertyChanged(nameof(UploadedDocumentsText));
                OnPropertyChanged(nameof(HasDocuments));
            };
        }

        public async Task EnsureDefaultRoleAsync()
        {
            // LoadRolesAsync applies the default selection itself, so returning here keeps it from
            // being applied twice.
            if (!_rolesLoaded || RolesForSelect == null || RolesForSelect.Count == 0)
            {
                await LoadRolesAsync();
                return;
            }

            await ApplyDefaultRoleSelectionAsync();
        }

        private async Task LoadRolesAsync()
        {
            try
            {
                var roles = await _employeeService.GetRolesAsync();
                // A null result from the service is treated as no roles.
                RolesForSelect = roles ?? new List<RoleDto>();

                _suppressRoleChange = true;
                try
                {
                    UserRoles.Clear();
                    foreach (var r in RolesForSelect)
                        UserRoles.Add(r.Name);
                }
                finally
                {
                    _suppressRoleChange = false;
                }

                _rolesLoaded = true;
                await ApplyDefaultRoleSelectionAsync();
            }
            catch (Exception)
            {
                // SelectedUserRole and SelectedRolePermissions are left as they were; only the
                // toggles are cleared.
                RolesForSelect = Array.Empty<RoleDto>();
                _rolesLoaded = false;
                ClearModuleToggles();
            }
        }
        private async Task ApplyDefaultRoleSelectionAsync()
        {
            // Example: a current selection "Manager" is kept if such a role exists; otherwise
            // "Employee" is used, otherwise the first role. With an empty list, the result is null
            // and the name falls back to "Employee".
            var employeeRole = FindRole(SelectedUserRole)
                               ?? FindRole(DefaultRoleName)
                               ?? RolesForSelect?.FirstOrDefault();

            var normalizedRole = employeeRole?.Name ?? DefaultRoleName;

            try
            {
                // Suppressed so that the setter hook does not start its own load; the awaited call
                // below does the load instead, so callers can await its completion.
                _suppressRoleChange = true;
                SelectedUserRole = normalizedRole;
            }
            finally
            {
                _suppressRoleChange = false;
            }

            // Load permissions and module toggles for the selected role
            await LoadRolePermissionsAsync(normalizedRole);
        }
        /// <summary>
        /// Finds a role by name (case-insensitive) from the currently loaded RolesForSelect list.
        /// Returns null if not found.
        /// </summary>
        private RoleDto? FindRole(string roleName)
        {
            // A null or whitespace name matches nothing; names are compared ignoring case, so
            // "employee" finds "Employee".
            if (string.IsNullOrWhiteSpace(roleName) || RolesForSelect == null)
                return null;

            return RolesForSelect.FirstOrDefault(r =>
                r.Name.Equals(roleName, StringComparison.OrdinalIgnoreCase));
        }
        public Guid? ResolveSelectedRoleId()
        {
            // Returns null when neither the selected role nor an "Employee" role is loaded.
            var role = FindRole(SelectedUserRole);
            if (role != null) return role.Id;

            // fallback: if Employee exists, use it
            var employee = FindRole("Employee");
            return employee?.Id;
        }
        #endregion

        #region Commands

        [RelayCommand]
        private void UploadDocument()
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter      = "Supported files|*.pdf;*.png;*.jpg;*.jpeg;*.gif;*.bmp"
            };

            // ShowDialog returns a nullable bool, so cancelling or closing the dialog (false or
            // null) adds nothing.
            if (dialog.ShowDialog() != true) return;

            foreach (var path in dialog.FileNames)
            {
                var info = new FileInfo(path);
                // Each item gets RemoveDocument as a callback, so the item can remove itself from
                // this list.
                UploadedDocuments.Add(
                    new UploadedFileItem(path, info.Length, RemoveDocument));
            }
        }

        private void RemoveDocument(UploadedFileItem item) => UploadedDocuments.Remove(item);

        #endregion

        #region Role permissions loading — WITH DIRECT API FALLBACK

        partial void OnIsSystemLoginEnabledChanged(bool value)
        {
            // Only turning login on triggers loading; turning it off keeps the role, permissions
            // and toggles.
            if (value)
                _ = EnsureDefaultRoleAsync();
        }

        partial void OnSelectedUserRoleChanged(string value)
        {
            if (_suppressRoleChange) return;
            // Not awaited; LoadRolePermissionsAsync catches its own exceptions.
            _ = LoadRolePermissionsAsync(value);
        }

        private async Task LoadRolePermissionsAsync(string roleName)
        {
            // Taken before any await, so later checks compare against the value for this call.
            var version = ++_permissionsLoadVersion;
            try
            {
                var role = FindRole(roleName);

                // An unknown role clears the list, the summary and the toggles, the same as a
                // failed load.
                if (role == null)
                {
                    SelectedRolePermissions = [];
                    PermissionsSummary.Clear();
                    ClearModuleToggles();
                    OnPropertyChanged(nameof(HasRolePermissions));
                    return;
                }

                // The permissions on the role object are used first; blank entries are dropped so
                // they cannot reach the parsing below.
                var permissions = role.Permissions?.Where(p => !string.IsNullOrWhiteSpace(p)).ToList() ?? [];

                // FALLBACK: permissions missing → call direct API
                if (permissions.Count == 0)
                {
                    var allPerms = await _roleManagementService.GetPermissionsByRoleIdAsync(role.Id);
                    // The version is checked only here and in the catch, because the role-object
                    // path has no await and cannot be overtaken.
                    if (version != _permissionsLoadVersion) return;
                    permissions = allPerms?.Where(p => !string.IsNullOrWhiteSpace(p)).ToList() ?? [];
                }

                SelectedRolePermissions = permissions;
                PopulateModuleTogglesFromPermissions(permissions);
                BuildPermissionsSummary(permissions);
            }
            catch (Exception)
            {
                // A failure from an overtaken load must not wipe the newer load's state.
                if (version != _permissionsLoadVersion) return;
                SelectedRolePermissions = [];
                PermissionsSummary.Clear();
                ClearModuleToggles();
                OnPropertyChanged(nameof(HasRolePermissions));
            }
        }


        /// <summary>
        /// Turns each module toggle on when the permission list holds
        /// at least one "Module.Action" entry for that module.
        /// </summary>
        private void PopulateModuleTogglesFromPermissions(List<string> permissions)
        {
            // Matches on the "Module." prefix, ignoring case: "payroll.View" turns Payroll on, but
            // "PayrollAdmin.View" or a bare "Payroll" do not.
            bool HasModule(List<string> keys, string module)
                => keys.Any(p => p.StartsWith(module + ".", StringComparison.OrdinalIgnoreCase));

            IsAttendanceEnabled = HasModule(permissions, "Attendance");
            IsPayrollEnabled = HasModule(permissions, "Payroll");
            IsPerformanceEnabled = HasModule(permissions, "Performance");
            IsDocumentsEnabled = HasModule(permissions, "Documents");
            IsLeavesEnabled = HasModule(permissions, "Leaves");
            IsRecruitmentEnabled = HasModule(permissions, "Recruitment");
            IsReportsEnabled = HasModule(permissions, "Reports");
            IsEventsEnabled = HasModule(permissions, "Events");
        }

        private void BuildPermissionsSummary(List<string> permissions)
        {
            PermissionsSummary.Clear();

            // Only entries with exactly one dot are kept, so "Reports" and "Leaves.Approve.All"
            // are left out. Grouping is case-sensitive, so "payroll.X" and "Payroll.Y" form two
            // groups. Example: ["Payroll.View","Attendance.Edit","Payroll.Edit"] gives Attendance
            // [Edit], then Payroll [Edit, View].
            var grouped = permissions
                .Select(p => p.Split('.'))
                .Where(parts => parts.Length == 2)
                .GroupBy(parts => parts[0])
                .OrderBy(g => g.Key);

            foreach (var group in grouped)
            {
                var actions = group
                    .Select(parts => parts[1])
                    .OrderBy(a => a)
                    .ToList();

                PermissionsSummary.Add(new RolePermissionGroup(group.Key, actions));
            }

            // Notify both properties so XAML observers fire
            OnPropertyChanged(nameof(HasRolePermissions));
            // The collection instance never changes, but this notice makes bindings re-read it
            // anyway.
            OnPropertyChanged(nameof(PermissionsSummary));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// SelectedUserRole is not cleared, so the default selection that follows keeps the
        /// previous role if it still exists, and reloads its permissions and toggles even with
        /// login off.
        /// </summary>
        public void Reset()
        {
            IsSystemLoginEnabled = false;
            OfficialEmail = string.Empty;
            UploadedDocuments.Clear();
            SelectedRolePermissions = [];
            PermissionsSummary.Clear();
            ClearModuleToggles();
            _ = EnsureDefaultRoleAsync();
        }

        /// <summary>
        /// Used when no role or no permissions apply, so the toggles never show a previous role's
        /// modules.
        /// </summary>
        private void ClearModuleToggles()
        {
            IsAttendanceEnabled = false;
            IsPayrollEnabled = false;
            IsPerformanceEnabled = false;
            IsDocumentsEnabled = false;
            IsLeavesEnabled = false;
            IsRecruitmentEnabled = false;
            IsReportsEnabled = false;
            IsEventsEnabled = false;
        }

        #endregion
    }

    /// <summary>
    /// Immutable record for one permission group.
    /// </summary>
    public record RolePermissionGroup(
        string Module,
        List<string> Actions);
}
