/*
 * Drives a settings tab that lists employees page by page with their login and role state, and
 * lets the user tick roles for one employee and save them. LoadAsync fetches roles first, which
 * builds both the role checkboxes and the filter list, and then fetches a page of employees.
 * Search text, filter changes and the paging commands reset or move CurrentPage and reload the
 * page. Selecting an employee stores its role ids in _originalRoleIds and ticks the matching
 * options. HasChanges compares the ticked set with that snapshot and gates SaveCommand, and a
 * version counter drops employee responses that a newer load has superseded.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels.Pages.Settings
{
    public partial class AssignRoleTabViewModel : ObservableObject
    {
        private readonly IUserManagementService _userService;
        private readonly IRoleManagementService _roleService;
        private readonly INotificationService _notifications;
        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// Incremented by each LoadEmployeesAsync call; a load applies its result and clears
        /// IsLoading only if no newer load started while it was awaiting.
        /// </summary>
        private int _loadVersion;

        public ObservableCollection<EmployeeAccessItem> Employees { get; } = new();
        public ObservableCollection<AssignableRoleOption> AvailableRoles { get; } = new();
        public ObservableCollection<RoleFilterOption> RoleFilters { get; } = new();

        [ObservableProperty] private string _searchText = string.Empty;
        [ObservableProperty] private bool _isLoading;
        [ObservableProperty] private RoleFilterOption? _selectedRoleFilter;
        [ObservableProperty] private int _currentPage = 1;
        [ObservableProperty] private int _totalPages = 1;
        [ObservableProperty] private int _totalCount;

        /// <summary>
        /// A change of selection raises notices for every derived selected-employee property and
        /// re-evaluates whether SaveCommand can run.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasSelectedEmployee))]
        [NotifyPropertyChangedFor(nameof(SelectedEmployeeName))]
        [NotifyPropertyChangedFor(nameof(SelectedEmployeeEmail))]
        [NotifyPropertyChangedFor(nameof(SelectedEmployeeDepartment))]
        [NotifyPropertyChangedFor(nameof(SelectedHasLogin))]
        [NotifyPropertyChangedFor(nameof(SelectedLoginHint))]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private EmployeeAccessItem? _selectedEmployee;

        public AssignRoleTabViewModel(
            IUserManagementService userService,
            IRoleManagementService roleService,
            INotificationService notifications,
            ISessionManager sessionManager)
        {
            _userService = userService;
            _roleService = roleService;
            _notifications = notifications;
            _sessionManager = sessionManager;
            // Re-labels rows, role options and filters whenever the language changes.
            LocalizationManager.LanguageChanged += (_, _) => RefreshLocalized();
        }

        /// <summary>
        /// Both view permissions are needed; without them LoadAsync and LoadEmployeesAsync return
        /// without fetching anything.
        /// </summary>
        public bool CanView =>
            PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Users", "View") &&
            PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Roles", "View");

        public bool CanEdit =>
            PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Users", "Update");

        public bool HasSelectedEmployee => SelectedEmployee is not null;
        public string SelectedEmployeeName => SelectedEmployee?.Name ?? string.Empty;
        public string SelectedEmployeeEmail => SelectedEmployee?.Email ?? string.Empty;
        public string SelectedEmployeeDepartment => SelectedEmployee?.DepartmentName ?? string.Empty;
        public bool SelectedHasLogin => SelectedEmployee?.HasLogin ?? false;
        public string SelectedLoginHint =>
            SelectedEmployee is null
                ? string.Empty
                : SelectedEmployee.HasLogin
                    ? Res("AssignRole_HasLoginHint", "This employee already has a login. Saving replaces their assigned roles.")
                    : Res("AssignRole_CreateLoginHint", "This employee has no login. Saving creates one and shows a temporary password.");

        public bool HasChanges
        {
            get
            {
                if (SelectedEmployee is null) return false;
                // Both sides are sorted, so tick order does not matter: an original [B, A] with A
                // and B ticked gives [A, B] on both sides, so there are no changes.
                var current = AvailableRoles.Where(r => r.IsSelected).Select(r => r.Id).OrderBy(id => id);
                var original = _originalRoleIds.OrderBy(id => id);
                return !current.SequenceEqual(original);
            }
        }

        private List<Guid> _originalRoleIds = new();

        public async Task LoadAsync()
        {
            if (!CanView) return;
            // Roles load first so the filter list and SelectedRoleFilter exist before the employee
            // query reads the filter's RoleId.
            await LoadRolesAsync();
            await LoadEmployeesAsync();
        }

        private async Task LoadRolesAsync()
        {
            try
            {
                // A null result is treated as no roles, which leaves only the "All roles" filter.
                var roles = await _roleService.GetAllRolesAsync() ?? new List<RoleDto>();

                AvailableRoles.Clear();
                foreach (var role in roles)
                {
                    var option = new AssignableRoleOption
                    {
                        Id = role.Id,
                        RawName = role.Name,
                        Description = role.Description ?? string.Empty
                    };
                    // Each checkbox toggle refreshes HasChanges and Save's enabled state, so the
                    // user's ticks are tracked with no other wiring.
                    option.PropertyChanged += (_, args) =>
                    {
                        if (args.PropertyName == nameof(AssignableRoleOption.IsSelected))
                        {
                            OnPropertyChanged(nameof(HasChanges));
                            SaveCommand.NotifyCanExecuteChanged();
                        }
                    };
                    AvailableRoles.Add(option);
                }

                RoleFilters.Clear();
                // The first filter has a null RoleId, meaning no role filter; RefreshLocalized
                // relies on it staying at index 0.
                RoleFilters.Add(new RoleFilterOption(null, Res("AssignRole_FilterAll", "All roles")));
                foreach (var role in roles)
                    RoleFilters.Add(new RoleFilterOption(role.Id, SystemRoleTabViewModel.LocalizeRoleName(role.Name)));

                // Setting this for the first time fires OnSelectedRoleFilterChanged, which starts
                // a background employee load; the load LoadAsync starts next gets a higher
                // version, so the earlier response is dropped.
                SelectedRoleFilter ??= RoleFilters.FirstOrDefault();
            }
            catch (Exception ex)
            {
                _notifications.ShowError(Res("AssignRole_ErrorTitle", "Error"), string.Format(Res("AssignRole_LoadRolesFailed", "Failed to load roles: {0}"), ex.Message));
            }
        }

        private async Task LoadEmployeesAsync()
        {
            if (!CanView) return;

            // Captured before any await so this call can tell later whether it is still the newest
            // load.
            var version = ++_loadVersion;
            IsLoading = true;

            try
            {
                var filter = new EmployeeAccessFilterDto(
                    SearchTerm: string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim(),
                    RoleId: SelectedRoleFilter?.RoleId,
                    HasLogin: null,
                    Page: CurrentPage,
                    PageSize: 20);

                var result = await _userService.GetEmployeeAccessAsync(filter);
                // A newer load has started, so this stale page is discarded and the newer load
                // fills the list.
                if (version != _loadVersion) return;
                if (result is null) return;

                Employees.Clear();
                foreach (var dto in result.Items)
                    Employees.Add(EmployeeAccessItem.FromDto(dto));

                // A server reply of 0 pages for an empty result still shows page 1 of 1, and
                // NextPage stays at its guard.
                TotalPages = Math.Max(1, result.TotalPages);
                TotalCount = result.TotalCount;
                // The page number from the server replaces the requested one; this does not
                // trigger another load.
                CurrentPage = result.Page;

                // Restore the selected employee if still in the page.
                if (SelectedEmployee is not null)
                {
                    // Rows are rebuilt from DTOs, so the match is by EmployeeId; re-selecting
                    // rebinds to the fresh row and resets the ticks to its saved roles, discarding
                    // unsaved ticks.
                    var match = Employees.FirstOrDefault(e => e.EmployeeId == SelectedEmployee.EmployeeId);
                    if (match is not null) SelectEmployee(match);
                    else ClearSelection();
                }
            }
            catch (Exception ex)
            {
                _notifications.ShowError(Res("AssignRole_ErrorTitle", "Error"), string.Format(Res("AssignRole_LoadEmployeesFailed", "Failed to load employees: {0}"), ex.Message));
            }
            finally
            {
                // Only the newest load clears IsLoading, so an older load that finishes late
                // cannot hide the indicator while a newer one is running.
                if (version == _loadVersion)
                    IsLoading = false;
            }
        }

        [RelayCommand]
        private void SelectEmployee(EmployeeAccessItem employee)
        {
            if (employee is null) return;

            // Exactly the given row is marked selected and every other row is unmarked.
            foreach (var e in Employees)
                e.IsSelected = e == employee;

            SelectedEmployee = employee;
            // A copy, so later ticks on the options cannot alter the baseline HasChanges compares
            // against.
            _originalRoleIds = employee.RoleIds.ToList();

            foreach (var option in AvailableRoles)
                option.IsSelected = employee.RoleIds.Contains(option.Id);

            // Raised explicitly because no option handler fires when every option's IsSelected was
            // already correct.
            OnPropertyChanged(nameof(HasChanges));
            SaveCommand.NotifyCanExecuteChanged();
        }

        [RelayCommand(CanExecute = nameof(CanSave))]
        private async Task SaveAsync()
        {
            if (SelectedEmployee is null) return;

            var selectedRoleIds = AvailableRoles.Where(r => r.IsSelected).Select(r => r.Id).ToList();

            // A new login requires at least one role; an employee who already has a login may be
            // saved with nothing ticked, which sends an empty list.
            if (!SelectedEmployee.HasLogin && selectedRoleIds.Count == 0)
            {
                _notifications.ShowError(
                    Res("AssignRole_ErrorTitle", "Error"),
                    Res("AssignRole_SelectRoleToCreate", "Select at least one role to create a login."));
                return;
            }

            // Held locally because SelectedEmployee can change during the await, for example when
            // a reload clears or rebinds the selection.
            var employee = SelectedEmployee;
            try
            {
                var result = await _userService.AssignRolesToEmployeeAsync(employee.EmployeeId, selectedRoleIds);

                if (result is null)
                {
                    _notifications.ShowError(
                        Res("AssignRole_ErrorTitle", "Error"),
                        Res("AssignRole_SaveFailed", "Failed to assign roles."));
                    return;
                }

                // Sync the row in place so the list reflects the new login/role state.
                employee.Apply(result.Access);
                // The row is always updated, but the baseline is reset only if the same row is
                // still selected, so a newer selection keeps its own snapshot.
                if (SelectedEmployee == employee)
                    _originalRoleIds = result.Access.RoleIds.ToList();
                // Apply changes the row rather than SelectedEmployee itself, so the dependent
                // properties are not notified automatically.
                OnPropertyChanged(nameof(SelectedHasLogin));
                OnPropertyChanged(nameof(SelectedLoginHint));
                OnPropertyChanged(nameof(HasChanges));
                SaveCommand.NotifyCanExecuteChanged();

                // The temporary password is shown only when a login was created and the server
                // returned a non-blank one; otherwise a plain saved message appears.
                if (result.LoginCreated && !string.IsNullOrWhiteSpace(result.TemporaryPassword))
                {
                    _notifications.ShowSuccess(
                        Res("AssignRole_LoginCreated", "Login created"),
                        string.Format(Res("AssignRole_TempPassword", "Temporary password: {0}"), result.TemporaryPassword));
                }
                else
                {
                    _notifications.ShowSuccess(
                        Res("AssignRole_Saved", "Saved"),
                        string.Format(Res("AssignRole_SavedDetail", "Roles updated for {0}."), employee.Name));
                }
            }
            catch (Exception ex)
            {
                _notifications.ShowError(
                    Res("AssignRole_ErrorTitle", "Error"),
                    string.Format(Res("AssignRole_SaveFailedDetail", "Failed to assign roles: {0}"), ex.Message));
            }
        }

        [RelayCommand]
        private async Task PrevPageAsync()
        {
            // This guard and the one in NextPageAsync keep the requested page within 1 to
            // TotalPages before the reload.
            if (CurrentPage <= 1) return;
            CurrentPage--;
            await LoadEmployeesAsync();
        }

        [RelayCommand]
        private async Task NextPageAsync()
        {
            if (CurrentPage >= TotalPages) return;
            CurrentPage++;
            await LoadEmployeesAsync();
        }

        /// <summary>
        /// Any search or filter change goes back to page 1 and starts a load without awaiting it;
        /// errors are handled inside, and overlapping loads are resolved by _loadVersion.
        /// </summary>
        partial void OnSearchTextChanged(string value) { CurrentPage = 1; _ = LoadEmployeesAsync(); }
        partial void OnSelectedRoleFilterChanged(RoleFilterOption? value) { CurrentPage = 1; _ = LoadEmployeesAsync(); }
        /// <summary>
        /// Save needs edit permission, a selected employee, at least one differing tick and no load
        /// in progress.
        /// </summary>
        private bool CanSave() => CanEdit && HasSelectedEmployee && HasChanges && !IsLoading;

        /// <summary>
        /// Used when a reloaded page no longer contains the selected employee; unticking everything
        /// and emptying the baseline makes HasChanges false.
        /// </summary>
        private void ClearSelection()
        {
            SelectedEmployee = null;
            _originalRoleIds = new List<Guid>();
            foreach (var o in AvailableRoles)
                o.IsSelected = false;
            OnPropertyChanged(nameof(HasChanges));
            SaveCommand.NotifyCanExecuteChanged();
        }

        private void RefreshLocalized()
        {
            foreach (var e in Employees)
                e.RefreshLocalized();
            foreach (var o in AvailableRoles)
                o.RefreshLocalized();
            // Index 0 is the "All roles" entry; the other filters take their name from the
            // matching role option, and a filter with no match keeps its old name.
            if (RoleFilters.Count > 0)
                RoleFilters[0].DisplayName = Res("AssignRole_FilterAll", "All roles");
            foreach (var filter in RoleFilters.Skip(1))
            {
                var role = AvailableRoles.FirstOrDefault(r => r.Id == filter.RoleId);
                if (role is not null)
                    filter.DisplayName = role.Name;
            }
            OnPropertyChanged(nameof(SelectedLoginHint));
            OnPropertyChanged(nameof(SelectedEmployeeName));
        }

        /// <summary>
        /// Looks the key up in the application's resources and falls back to the English default
        /// when there is no application, the key is missing or the resource is not a string.
        /// </summary>
        private static string Res(string key, string fallback)
            => System.Windows.Application.Current?.TryFindResource(key) as string ?? fallback;
    }
}
