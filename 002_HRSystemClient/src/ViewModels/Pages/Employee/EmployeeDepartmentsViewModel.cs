/*
 * Backs the departments page: it loads departments from the department service, filters and pages
 * them for a table, and runs a side drawer that views, creates or edits one department together
 * with its manager and members. _allDepartments holds the loaded rows; every search, manager
 * filter or page change goes through ApplyDeptFiltersAndLoad, which rebuilds DisplayedDepartments
 * and the page buttons. The drawer state (editing id, form fields, touched flags, member lists) is
 * cleared by ResetNewDeptForm each time the drawer opens or closes. Deletion takes two steps: a
 * request opens a confirmation, and the confirm command deletes, updates the local list and then
 * reloads from the server. Changes to bound collections and totals after awaited service calls run
 * on the WPF dispatcher.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels.Pages.Employee;

using Application = System.Windows.Application;

public partial class EmployeeDepartmentsViewModel : ObservableObject
{
    /// <summary>
    /// File name of the PDF catalog that BrowseDirectory looks for under the application's
    /// Assets/Docs folder; it is also the default name offered in the save dialog.
    /// </summary>
    private const string HrCatalogFileName = "garrenia-hr-catalog.pdf";

    private readonly IEmployeeService _employeeService;
    private readonly IDepartmentService _departmentService;
    private readonly INotificationService _notifications;
    private readonly ISessionManager _sessionManager;
    private readonly ICsvExportService _csvExport;
    private readonly IFileDialogService _fileDialogService;

    /// <summary>
    /// Every department row from the last successful full load, with local edits applied. The
    /// summary totals, the manager filter options, the search and export all read this list;
    /// DisplayedDepartments only ever holds one page of it.
    /// </summary>
    private readonly List<DepartmentRecord> _allDepartments = new();
    /// <summary>Light department rows for the directory's department filter (name + description + manager).</summary>
    public IReadOnlyList<DepartmentSelectDto> DepartmentSelectSnapshot { get; private set; } = Array.Empty<DepartmentSelectDto>();

    // Edit mode tracking (null = create mode)
    private Guid? _editingDepartmentId;
    /// <summary>
    /// Code, active flag and sort order of the department being edited, copied from the loaded DTO
    /// so that UpdateDepartmentDto sends them back unchanged, since the form has no fields for
    /// them.
    /// </summary>
    private string _editingDepartmentCode = string.Empty;
    private bool _editingDepartmentIsActive = true;
    private int _editingDepartmentSortOrder;

    /// <summary>
    /// Rows shown in the table: at most five, the current page of the filtered list.
    /// </summary>
    public ObservableCollection<DepartmentRecord> DisplayedDepartments { get; } = new();
    /// <summary>
    /// Page buttons under the table; a PageItem with a null page marks an ellipsis gap.
    /// </summary>
    public ObservableCollection<PageItem> DeptPageItems { get; } = new();

    // Manager filter options
    public ObservableCollection<string> ManagerFilterOptions { get; } = new();

    public EmployeeDepartmentsViewModel(
        IEmployeeService employeeService,
        IDepartmentService departmentService,
        INotificationService notifications,
        ISessionManager sessionManager,
        ICsvExportService csvExport,
        IFileDialogService fileDialogService)
    {
        _employeeService = employeeService;
        _departmentService = departmentService;
        _notifications = notifications;
        _sessionManager = sessionManager;
        _csvExport = csvExport;
        _fileDialogService = fileDialogService;

        // Localized strings are read through Res on each get, so on a language change these raises
        // make the bindings read them again; the manager filter's first entry is a stored string
        // and has to be replaced explicitly.
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(DeptPaginationInfo));
            OnPropertyChanged(nameof(DeptDrawerTitle));
            OnPropertyChanged(nameof(DeptMembersSectionDesc));
            OnPropertyChanged(nameof(DeptMembersShowingInfo));
            OnPropertyChanged(nameof(CanCreateDepartment));
            OnPropertyChanged(nameof(CanUpdateDepartment));
            OnPropertyChanged(nameof(CanDeleteDepartment));
            RelabelManagerFilter();
        };
    }

    /// <summary>
    /// Read from the current session user on every get, so a binding only sees a new value after a
    /// PropertyChanged raise for the property.
    /// </summary>
    public bool CanCreateDepartment => PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Departments", "Create");

    public bool CanUpdateDepartment => PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Departments", "Update");

    public bool CanDeleteDepartment => PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Departments", "Delete");
    public int TotalDepartments => _allDepartments.Count;
    /// <summary>
    /// Counts rows whose DepartmentHead is not empty, as it stands after MapToDepartmentRecord.
    /// </summary>
    public int TotalManagers => _allDepartments.Count(d => !string.IsNullOrEmpty(d.DepartmentHead));
    public int TotalDeptMembers => _allDepartments.Sum(d => d.TotalMembers);
    /// <summary>
    /// Share of active departments, truncated rather than rounded: 3 active of 4 gives 75%, and 2
    /// of 3 gives 66.66, shown as 66%. An empty list shows 0% instead of dividing by zero.
    /// </summary>
    public string DepartmentHealth =>
        _allDepartments.Count == 0 ? "0%" :
        $"{(int)((double)_allDepartments.Count(d => d.IsActive) / _allDepartments.Count * 100)}%";

    [ObservableProperty] private bool _isDeptLoading;

    /// <summary>
    /// Number of rows left after search and manager filtering, set by ApplyDeptFiltersAndLoad; page
    /// count and pagination text derive from it.
    /// </summary>
    private int _deptFilteredTotal = 0;

    /// <summary>
    /// Text of the first manager filter entry, which means no manager filter;
    /// GetFilteredDepartments treats whatever string sits at index 0 as that entry.
    /// </summary>
    private static string AllManagersLabel => Res("Dept_FilterByManager");

    /// <summary>
    /// Swaps the first entry for the new language's label. If the old label was selected it is
    /// selected again under the new text, because a selection still holding the old text would no
    /// longer match index 0 and would filter on it as a manager name.
    /// </summary>
    private void RelabelManagerFilter()
    {
        if (ManagerFilterOptions.Count == 0) return;
        var wasAll = SelectedManagerFilter == ManagerFilterOptions[0];
        ManagerFilterOptions[0] = AllManagersLabel;
        if (wasAll) SelectedManagerFilter = ManagerFilterOptions[0];
    }
    /// <summary>
    /// Page size is a fixed five: 12 filtered rows give Ceiling(2.4) = 3 pages, and 0 rows give 0
    /// pages.
    /// </summary>
    public int DeptTotalPages => (int)Math.Ceiling(_deptFilteredTotal / 5.0);
    public bool DeptCanGoNextPage => DeptCurrentPage < DeptTotalPages;
    public bool DeptCanGoPrevPage => DeptCurrentPage > 1;
    public string DeptPaginationInfo
    {
        get
        {
            if (_deptFilteredTotal == 0) return Res("Pagination_NoResults");
            // With 12 rows on page 3: start = 2*5+1 = 11 and end = Min(15, 12) = 12, so the format
            // gets 11, 12, 12.
            var start = (DeptCurrentPage - 1) * 5 + 1;
            var end = Math.Min(DeptCurrentPage * 5, _deptFilteredTotal);
            return string.Format(Res("Pagination_ShowingDepts"), start, end, _deptFilteredTotal);
        }
    }

    /// <summary>
    /// Looks up a string resource in the application resources and falls back to the key itself
    /// when it is missing or not a string, so an absent translation shows the key text.
    /// </summary>
    private static string Res(string key) => Application.Current.Resources[key] as string ?? key;

    /// <summary>
    /// Enabled state comes from DeptCanGoNextPage; ApplyDeptFiltersAndLoad raises
    /// NotifyCanExecuteChanged on both page commands after each refresh.
    /// </summary>
    [RelayCommand(CanExecute = nameof(DeptCanGoNextPage))]
    private void NextDeptPage() { if (DeptCurrentPage < DeptTotalPages) DeptCurrentPage++; }

    [RelayCommand(CanExecute = nameof(DeptCanGoPrevPage))]
    private void PrevDeptPage() { if (DeptCurrentPage > 1) DeptCurrentPage--; }

    [RelayCommand]
    private void GoToDeptPage(int page) { if (page >= 1 && page <= DeptTotalPages && page != DeptCurrentPage) DeptCurrentPage = page; }

    // ── Table triple-dot actions ──────────────────────────────────────────────
    [RelayCommand]
    private void ViewDepartmentDetails(DepartmentRecord dept)
    {
        // A row with an empty id cannot be looked up on the server, so nothing is sent.
        if (dept.Id == Guid.Empty) return;
        // Only broadcasts the department id with the view-only flag; this class does not open the
        // drawer from here.
        WeakReferenceMessenger.Default.Send(new OpenCreateDeptDrawerMessage(dept.Id, IsViewOnly: true));
    }

    [ObservableProperty] private string _deptError = string.Empty;

    [RelayCommand]
    private void DeleteDepartment(DepartmentRecord dept)
    {
        // Rows with an empty id are ignored, as in ViewDepartmentDetails.
        if (dept.Id == Guid.Empty) return;
        RequestDeleteDepartment(dept.Id, dept.Name);
    }

    [RelayCommand]
    private void DeleteCurrentDepartment()
    {
        // Only meaningful while the drawer is editing an existing department; in create mode there
        // is nothing to delete.
        if (!_editingDepartmentId.HasValue) return;
        // The name for the confirmation prefers the text in the form, then the name in the loaded
        // list, then a generic phrase.
        var departmentName = !string.IsNullOrWhiteSpace(NewDeptName)
            ? NewDeptName.Trim()
            : _allDepartments.FirstOrDefault(d => d.Id == _editingDepartmentId.Value)?.Name ?? "this department";
        RequestDeleteDepartment(_editingDepartmentId.Value, departmentName);
    }

    /// <summary>
    /// Shared by the row action and the drawer's delete button: it checks permission, remembers the
    /// target id and name, and opens the confirmation; the actual delete waits for
    /// ConfirmDeleteDepartmentAsync.
    /// </summary>
    private void RequestDeleteDepartment(Guid departmentId, string departmentName)
    {
        if (!CanDeleteDepartment)
        {
            _notifications.ShowError("Permission Denied", "You do not have permission to delete departments.");
            return;
        }

        _pendingDeleteDepartmentId = departmentId;
        DeleteDepartmentName = departmentName;
        IsDeleteConfirmOpen = true;
    }

    [RelayCommand]
    private void CancelDeleteDepartment()
    {
        // Clears every piece of confirmation state, including the in-progress flag, so the dialog
        // can be reopened for another department.
        IsDeleteConfirmOpen = false;
        _pendingDeleteDepartmentId = null;
        DeleteDepartmentName = string.Empty;
        IsDeletingDepartment = false;
    }

    [RelayCommand]
    private async Task ConfirmDeleteDepartmentAsync()
    {
        if (!_pendingDeleteDepartmentId.HasValue) return;
        // Permission is checked again at confirm time as well as at request time; a failure here
        // also closes the confirmation.
        if (!CanDeleteDepartment)
        {
            _notifications.ShowError("Permission Denied", "You do not have permission to delete departments.");
            CancelDeleteDepartment();
            return;
        }

        IsDeletingDepartment = true;
        // Id and name are copied into locals before the await because CancelDeleteDepartment, run
        // inside the dispatcher block, clears the fields they come from.
        var departmentId = _pendingDeleteDepartmentId.Value;
        var departmentName = DeleteDepartmentName;

        try
        {
            var deleted = await _departmentService.DeleteDepartmentAsync(departmentId);
            // On a false result the confirmation stays open with the pending id kept, so the user
            // can confirm again or cancel.
            if (!deleted)
            {
                _notifications.ShowError("Departments", "Failed to delete department.");
                return;
            }

            // The removal touches the bound list and raises change notices, so it runs on the UI
            // thread. The table is refreshed from the local list before the server reload that
            // follows.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var record = _allDepartments.FirstOrDefault(d => d.Id == departmentId);
                if (record is not null) _allDepartments.Remove(record);
                OnPropertyChanged(nameof(TotalDepartments));
                OnPropertyChanged(nameof(TotalManagers));
                OnPropertyChanged(nameof(TotalDeptMembers));
                OnPropertyChanged(nameof(DepartmentHealth));
                ApplyDeptFiltersAndLoad();

                // Closes the drawer only if it currently shows the department that was just
                // deleted.
                if (_editingDepartmentId == departmentId)
                    NotifyCloseDrawer();

                CancelDeleteDepartment();
            });

            _notifications.ShowSuccess("Department Deleted", $"{departmentName} was deleted.");
            // Reload from the server runs without being awaited; the command finishes once the
            // local update and notice are done.
            _ = LoadDepartmentsAsync();
        }
        catch (ApiException ex)
        {
            _notifications.ShowError("Departments", string.IsNullOrWhiteSpace(ex.Message) ? "Failed to delete department." : ex.Message);
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Departments", ex.Message);
        }
        finally
        {
            // Also reached on the early return for a false result, so the in-progress flag is
            // cleared on every path.
            IsDeletingDepartment = false;
        }
    }

    // ── Header actions ────────────────────────────────────────────────────────
    [RelayCommand]
    private void ExportDepartments()
    {
        // Exports every row that passes the current search and manager filter, not just the
        // visible page.
        var rows = GetFilteredDepartments();
        _csvExport.TrySaveCsv("Export Departments", "departments.csv",
            ["Name", "Department Head", "Members", "Open Positions", "Status"],
            rows.Select(d => new[]
            {
                d.Name, d.DepartmentHead, d.TotalMembers.ToString(), d.OpenPositions.ToString(),
                d.IsActive ? "Active" : "Inactive",
            }));
    }

    // ── Load from API ─────────────────────────────────────────────────────────
    public void OnTabActivated()
    {
        // Refreshes the table from the cached list without a server call; before the first load
        // the list is empty and nothing happens.
        if (_allDepartments.Count > 0) ApplyDeptFiltersAndLoad();
    }

    public async Task LoadDepartmentsAsync()
    {
        IsDeptLoading = true;
        DeptError = string.Empty;
        try
        {
            // Select slice drives the dropdown + the directory's filter; the full list (which carries
            // ManagerName/IsActive/EmployeeCount/timestamps) drives the table.
            try
            {
                // The two requests run one after the other; the select slice is stored even when
                // the full list comes back null.
                var deptSelect = await _departmentService.GetDepartmentsForSelectAsync();
                var deptFull   = await _departmentService.GetAllDepartmentsAsync();

                DepartmentSelectSnapshot = deptSelect ?? [];

                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // A null full list keeps the previous rows instead of clearing the table.
                    if (deptFull is not null)
                    {
                        _allDepartments.Clear();
                        foreach (var d in deptFull)
                            _allDepartments.Add(MapToDepartmentRecord(d));
                    }

                    // The manager options are rebuilt from the rows after the reload, with the
                    // "all managers" label always at index 0.
                    ManagerFilterOptions.Clear();
                    ManagerFilterOptions.Add(AllManagersLabel);
                    foreach (var m in _allDepartments.Where(x => !string.IsNullOrEmpty(x.DepartmentHead)))
                        ManagerFilterOptions.Add(m.DepartmentHead);
                    // Selecting the label fires a filter change only when the value differs; the
                    // explicit ApplyDeptFiltersAndLoad below makes sure the table is rebuilt
                    // either way.
                    SelectedManagerFilter = AllManagersLabel;

                    ApplyDeptFiltersAndLoad();
                    OnPropertyChanged(nameof(TotalDepartments));
                    OnPropertyChanged(nameof(TotalManagers));
                    OnPropertyChanged(nameof(TotalDeptMembers));
                    OnPropertyChanged(nameof(DepartmentHealth));
                });
            }
            catch (ApiException) { }
            catch (Exception ex)
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                    _notifications.ShowError("Departments", ex.Message));
            }
        }
        finally
        {
            // The loading flag is cleared on the dispatcher on every path, including after an
            // exception.
            await Application.Current.Dispatcher.InvokeAsync(() => IsDeptLoading = false);
        }
    }

    /// <summary>
    /// Turns a department DTO into a table row. A missing manager gives the head text "—" and the
    /// initials "??"; OpenPositions is always 0 here.
    /// </summary>
    private static DepartmentRecord MapToDepartmentRecord(DepartmentDto dto)
    {
        // Initials are the first letters of up to two words of the manager name: "ana maria lopez"
        // gives "AM", and "Lee" gives "L".
        var words = (dto.ManagerName ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var initials = string.Concat(words.Take(2).Select(w => w[0])).ToUpper();
        var (bg, fg, icon) = EmployeeDepartmentIcons.Resolve(dto.Name);
        return new DepartmentRecord
        {
            Id = dto.Id,
            Name = dto.Name,
            DepartmentHead = dto.ManagerName ?? "—",
            HeadInitials = string.IsNullOrEmpty(dto.ManagerName) ? "??" : initials,
            IconBackground = bg,
            IconForeground = fg,
            IconData = icon,
            TotalMembers = dto.EmployeeCount,
            OpenPositions = 0,
            IsActive = dto.IsActive,
        };
    }

    // ── Filters & pagination ──────────────────────────────────────────────────
    [ObservableProperty, NotifyPropertyChangedFor(nameof(DeptPaginationInfo), nameof(DeptCanGoNextPage), nameof(DeptCanGoPrevPage))]
    private int _deptCurrentPage = 1;

    /// <summary>
    /// Generated hook called after DeptCurrentPage changes, so every page change reloads the
    /// visible rows.
    /// </summary>
    partial void OnDeptCurrentPageChanged(int value) => ApplyDeptFiltersAndLoad();

    /// <summary>
    /// A search or manager filter change returns to page 1. If the page is already 1, setting it
    /// would not raise a change, so the table is rebuilt directly.
    /// </summary>
    private void ResetDeptToFirstPage()
    {
        if (DeptCurrentPage == 1) ApplyDeptFiltersAndLoad();
        else DeptCurrentPage = 1;
    }

    [ObservableProperty] private string _deptSearchText = string.Empty;
    [ObservableProperty] private string _selectedManagerFilter = string.Empty;

    partial void OnDeptSearchTextChanged(string value) => ResetDeptToFirstPage();

    partial void OnSelectedManagerFilterChanged(string value) => ResetDeptToFirstPage();

    private List<DepartmentRecord> GetFilteredDepartments()
    {
        IEnumerable<DepartmentRecord> filtered = _allDepartments.AsEnumerable();

        if (!string.IsNullOrWhiteSpace(DeptSearchText))
        {
            // Search is a trimmed, case-insensitive substring match on the department name or head
            // name.
            var term = DeptSearchText.Trim().ToLowerInvariant();
            filtered = filtered.Where(d =>
                d.Name.ToLowerInvariant().Contains(term) ||
                d.DepartmentHead.ToLowerInvariant().Contains(term));
        }

        var firstOption = ManagerFilterOptions.FirstOrDefault();
        // Manager filtering is an exact match on DepartmentHead, skipped when the selection is
        // empty or is the first, "all managers" option.
        if (!string.IsNullOrEmpty(SelectedManagerFilter) && SelectedManagerFilter != firstOption)
            filtered = filtered.Where(d => d.DepartmentHead == SelectedManagerFilter);

        return filtered.ToList();
    }

    private void ApplyDeptFiltersAndLoad()
    {
        var filteredAll = GetFilteredDepartments();
        _deptFilteredTotal = filteredAll.Count;
        // If the current page lies past the last page (e.g. after a delete), move to the last
        // page; the page change applies the filters again.
        if (DeptCurrentPage > DeptTotalPages && DeptTotalPages > 0)
        {
            DeptCurrentPage = DeptTotalPages;
            return;
        }
        OnPropertyChanged(nameof(DeptTotalPages));
        OnPropertyChanged(nameof(DeptPaginationInfo));
        OnPropertyChanged(nameof(DeptCanGoNextPage));
        OnPropertyChanged(nameof(DeptCanGoPrevPage));
        NextDeptPageCommand.NotifyCanExecuteChanged();
        PrevDeptPageCommand.NotifyCanExecuteChanged();

        // Page 3 takes rows 11 to 15 of the filtered list (Skip 10, Take 5).
        var page = filteredAll
            .Skip((DeptCurrentPage - 1) * 5)
            .Take(5)
            .ToList();

        DisplayedDepartments.Clear();
        foreach (var d in page) DisplayedDepartments.Add(d);
        BuildDeptPageItems();
    }

    /// <summary>
    /// Rebuilds the page buttons from DeptTotalPages and DeptCurrentPage. No buttons are shown for
    /// zero or one page, and up to seven pages are all listed.
    /// </summary>
    private void BuildDeptPageItems()
    {
        DeptPageItems.Clear();
        int total = DeptTotalPages;
        if (total <= 1) return;

        // Build a list that may contain null sentinels (ellipsis placeholders)
        var slots = new List<int?>();

        // Above seven pages it shows first, last, the current page with its neighbours, and gaps.
        // For 10 pages on page 5 the slots are 1, gap, 4, 5, 6, gap, 10; on page 2 they are 1, 2,
        // 3, gap, 10; on page 10 they are 1, gap, 9, 10.
        if (total <= 7)
        {
            for (int i = 1; i <= total; i++) slots.Add(i);
        }
        else
        {
            slots.Add(1);
            if (DeptCurrentPage > 3) slots.Add(null);

            // Neighbours are clamped to 2 and total-1 so they never duplicate the first or last
            // slot.
            int lo = Math.Max(2, DeptCurrentPage - 1);
            int hi = Math.Min(total - 1, DeptCurrentPage + 1);
            for (int p = lo; p <= hi; p++) slots.Add(p);

            if (DeptCurrentPage < total - 2) slots.Add(null);
            slots.Add(total);
        }

        foreach (var slot in slots)
            DeptPageItems.Add(new PageItem(slot, slot == DeptCurrentPage));
    }

    // ── Drawer (Create / Edit) ───────────────────────────────────────────────
    [ObservableProperty, NotifyPropertyChangedFor(nameof(DeptDrawerTitle), nameof(DeptMembersSectionDesc), nameof(DeptMembersShowingInfo), nameof(IsDeptEditFormVisible), nameof(IsDeptViewFooterVisible))]
    private bool _isDeptViewOnlyMode;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsDeptEditFormVisible), nameof(IsDeptViewFooterVisible))]
    private bool _isDeptFormVisible;
    /// <summary>
    /// The edit form and the view footer are mutually exclusive, and both are hidden while the form
    /// is closed.
    /// </summary>
    public bool IsDeptEditFormVisible   => IsDeptFormVisible && !IsDeptViewOnlyMode;
    public bool IsDeptViewFooterVisible => IsDeptFormVisible &&  IsDeptViewOnlyMode;

    /// <summary>
    /// View mode wins over the editing id; otherwise a set editing id means edit and no id means
    /// create.
    /// </summary>
    public string DeptDrawerTitle        => IsDeptViewOnlyMode ? Res("Dept_ViewDetailsTitle") : _editingDepartmentId.HasValue ? Res("Dept_EditTitle") : Res("Dept_Create");
    public string DeptMembersSectionDesc => IsDeptViewOnlyMode ? Res("Dept_MembersDescView") : Res("Dept_MembersDesc");

    /// <summary>
    /// Read-only display of the name and description, showing "—" when blank.
    /// </summary>
    public string DeptDisplayName        => !string.IsNullOrWhiteSpace(NewDeptName)        ? NewDeptName        : "—";
    public string DeptDisplayDescription => !string.IsNullOrWhiteSpace(NewDeptDescription) ? NewDeptDescription : "—";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(NewDeptNameError), nameof(HasNewDeptNameError), nameof(DeptDisplayName))]
    private string _newDeptName = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNewDeptHeadError), nameof(NewDeptHeadError))]
    private EmployeeRecord? _selectedNewDeptHead;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(DeptDisplayDescription))]
    private string _newDeptDescription = string.Empty;

    /// <summary>
    /// The error text is computed whenever the field is invalid; the Has…Error properties decide
    /// whether it is shown.
    /// </summary>
    public string NewDeptNameError  => string.IsNullOrWhiteSpace(NewDeptName)  ? Res("Dept_NameRequired") : string.Empty;
    public string NewDeptHeadError  => SelectedNewDeptHead is null             ? Res("Dept_HeadRequired") : string.Empty;
    /// <summary>
    /// Errors show only after the field is marked touched, so a freshly opened form shows no
    /// validation messages.
    /// </summary>
    public bool HasNewDeptNameError => _newDeptNameTouched && !string.IsNullOrEmpty(NewDeptNameError);
    public bool HasNewDeptHeadError => _newDeptHeadTouched && !string.IsNullOrEmpty(NewDeptHeadError);

    private bool _newDeptNameTouched;
    private bool _newDeptHeadTouched;

    public void MarkNewDeptNameTouched() { _newDeptNameTouched = true; OnPropertyChanged(nameof(HasNewDeptNameError)); }
    public void MarkNewDeptHeadTouched() { _newDeptHeadTouched = true; OnPropertyChanged(nameof(HasNewDeptHeadError)); }
    /// <summary>
    /// Used on save, so both errors appear even if the user never touched the fields.
    /// </summary>
    private void MarkAllDeptFieldsTouched()
    {
        _newDeptNameTouched = true;
        _newDeptHeadTouched = true;
        OnPropertyChanged(nameof(HasNewDeptNameError));
        OnPropertyChanged(nameof(HasNewDeptHeadError));
    }

    /// <summary>
    /// Employees shown as addable members: at most 20, excluding current members, filtered by the
    /// member search.
    /// </summary>
    public ObservableCollection<EmployeeRecord> FilteredDeptCandidates { get; } = new();
    public ObservableCollection<EmployeeRecord> NewDeptMembers { get; } = new();
    /// <summary>
    /// All employees from the select endpoint, sorted by name; the source for candidates and for
    /// head options.
    /// </summary>
    private List<EmployeeRecord> _employeesForDeptDrawer = new();
    private List<EmployeeRecord> _newDeptHeadOptions = new();

    public IReadOnlyList<EmployeeRecord> NewDeptHeadOptions => _newDeptHeadOptions;

    [ObservableProperty]
    private string _deptMemberSearchQuery = string.Empty;

    partial void OnDeptMemberSearchQueryChanged(string value) => RefreshDeptCandidates();

    [ObservableProperty]
    private string _saveDeptError = string.Empty;

    /// <summary>
    /// View mode shows a formatted member count, while edit and create mode show the count followed
    /// by a "selected" label.
    /// </summary>
    public string DeptMembersShowingInfo => NewDeptMembers.Count == 0
        ? (IsDeptViewOnlyMode ? Res("Dept_NoMembersInDept") : Res("Dept_NoMembersSelected"))
        : IsDeptViewOnlyMode
            ? string.Format(Res("Dept_MemberCount"), NewDeptMembers.Count)
            : $"{NewDeptMembers.Count} {Res("Dept_MembersSelected")}";

    /// <summary>
    /// Every open starts from a reset form. With an id it loads that department, and the drawer
    /// becomes visible inside LoadDepartmentDetailsAsync; without an id it opens an empty create
    /// form.
    /// </summary>
    public async Task OpenDeptDrawerAsync(Guid? departmentId = null, bool isViewOnly = false)
    {
        ResetNewDeptForm();
        IsDeptViewOnlyMode = isViewOnly;
        // Raised here because CanUpdateDepartment is read from the session on each get and the
        // drawer's edit button binds to it.
        OnPropertyChanged(nameof(CanUpdateDepartment));

        if (departmentId.HasValue)
        {
            await LoadDepartmentDetailsAsync(departmentId.Value);
            return;
        }

        IsDeptFormVisible   = true;
        // Create mode is never view-only, whatever isViewOnly was passed.
        IsDeptViewOnlyMode  = false;
        await LoadEmployeesForDeptDrawerAsync();
        RefreshDeptCandidates();
        OnPropertyChanged(nameof(DeptDrawerTitle));
    }

    private async Task LoadDepartmentDetailsAsync(Guid departmentId)
    {
        try
        {
            // Both requests finish before the null check, so a missing department still costs the
            // employee request.
            var dept = await _departmentService.GetDepartmentByIdAsync(departmentId);
            var employees = await _departmentService.GetDepartmentEmployeesAsync(departmentId);
            if (dept is null)
            {
                _notifications.ShowError("Department", "Department not found.");
                NotifyCloseDrawer();
                return;
            }

            // The employee list is loaded before the form is filled so the manager can be matched
            // against it as the selected head.
            await LoadEmployeesForDeptDrawerAsync();

            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                IsDeptFormVisible = true;

                _editingDepartmentId = dept.Id;
                _editingDepartmentCode = dept.Code;
                _editingDepartmentIsActive = dept.IsActive;
                _editingDepartmentSortOrder = dept.SortOrder;

                NewDeptName = dept.Name;
                NewDeptDescription = dept.Description ?? string.Empty;

                if (dept.ManagerId.HasValue)
                {
                    // If the manager is not in the select list, a minimal record is built from the
                    // department's own manager fields so the head is still shown.
                    SelectedNewDeptHead = _employeesForDeptDrawer.FirstOrDefault(e => e.Id == dept.ManagerId.Value)
                        ?? MapManagerToEmployeeRecord(dept);
                }

                NewDeptMembers.Clear();
                // A null employee result leaves the member list empty.
                foreach (var emp in employees ?? [])
                    NewDeptMembers.Add(MapToEmployeeRecord(emp));

                OnPropertyChanged(nameof(DeptMembersShowingInfo));
            });
        }
        catch (ApiException)
        {
            // An ApiException closes the drawer without a notification from this method; other
            // exceptions also show their message.
            NotifyCloseDrawer();
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Department", ex.Message);
            NotifyCloseDrawer();
        }
    }

    /// <summary>
    /// Maps a department employee to a member row, using "—" for a missing code, department or job
    /// title.
    /// </summary>
    private static EmployeeRecord MapToEmployeeRecord(EmployeeListDto dto) => new()
    {
        Id = dto.Id,
        Name = dto.FullName,
        Email = dto.Email,
        EmployeeId = dto.EmployeeCode ?? "—",
        Department = dto.DepartmentName ?? "—",
        JobTitle = dto.PositionTitle ?? "—",
        EmploymentType = dto.EmploymentTypeName,
        Status = dto.EmploymentStatusName,
        PhotoPath = dto.ProfilePictureUrl,
    };

    /// <summary>
    /// Called only when ManagerId has a value, so the Guid.Empty fallback does not arise from the
    /// shown caller.
    /// </summary>
    private static EmployeeRecord MapManagerToEmployeeRecord(DepartmentDto dept) => new()
    {
        Id = dept.ManagerId ?? Guid.Empty,
        Name = dept.ManagerName ?? "—",
        Email = string.Empty,
        EmployeeId = "—",
        Department = dept.Name,
        JobTitle = "—",
        EmploymentType = "—",
        Status = "—",
    };

    /// <summary>
    /// Builds lightweight records from the select endpoint; job title, type and status are
    /// placeholders, so member search by job title only matches "—".
    /// </summary>
    private async Task LoadEmployeesForDeptDrawerAsync()
    {
        try
        {
            var employees = await _employeeService.GetEmployeesForSelectAsync();
            _employeesForDeptDrawer = (employees ?? [])
                .Select(e => new EmployeeRecord
                {
                    Id = e.Id,
                    Name = e.FullName,
                    Email = string.Empty,
                    EmployeeId = e.EmployeeCode ?? "—",
                    Department = e.DepartmentName ?? "—",
                    JobTitle = "—",
                    EmploymentType = "—",
                    Status = "—",
                })
                .OrderBy(e => e.Name)
                .ToList();
            // Head options are a separate copy of the same sorted list.
            _newDeptHeadOptions = _employeesForDeptDrawer.ToList();
            OnPropertyChanged(nameof(NewDeptHeadOptions));
        }
        catch
        {
            // Any failure leaves both lists empty, so the drawer opens with no candidates or head
            // options rather than failing.
            _employeesForDeptDrawer = new();
            _newDeptHeadOptions = new();
        }
    }

    [RelayCommand] private void RequestOpenCreateDeptDrawer()
    {
        // Without create permission the command does nothing and sends no message.
        if (!CanCreateDepartment) return;
        WeakReferenceMessenger.Default.Send(new OpenCreateDeptDrawerMessage());
    }

    [RelayCommand]
    private void EnableDeptEditMode()
    {
        if (!CanUpdateDepartment) return;
        IsDeptFormVisible  = true;
        IsDeptViewOnlyMode = false;
        RefreshDeptCandidates();
    }

    [RelayCommand] private void CloseCreateDeptDrawer() => NotifyCloseDrawer();

    /// <summary>
    /// Resets the form before broadcasting the close message, so the drawer's state is already
    /// empty when any recipient reacts.
    /// </summary>
    private void NotifyCloseDrawer()
    {
        ResetNewDeptForm();
        WeakReferenceMessenger.Default.Send(new CloseCreateDeptDrawerMessage());
    }

    [RelayCommand]
    private void BrowseDirectory()
    {
        // The catalog is looked for next to the application in Assets/Docs.
        var sourcePath = Path.Combine(AppContext.BaseDirectory, "Assets", "Docs", HrCatalogFileName);
        if (!File.Exists(sourcePath))
        {
            _notifications.ShowError(Res("Dept_CatalogTitle"), Res("Dept_CatalogMissing"));
            return;
        }

        var targetPath = _fileDialogService.ShowSaveFileDialog(new SaveFileDialogOptions(
            Title: Res("Dept_SaveCatalogTitle"),
            Filter: "PDF (*.pdf)|*.pdf",
            FileName: HrCatalogFileName));

        // An empty or whitespace path from the dialog is treated as cancel.
        if (string.IsNullOrWhiteSpace(targetPath))
            return;

        try
        {
            // Overwrites an existing file at the chosen path, then opens the copy with the shell's
            // default handler for PDFs.
            File.Copy(sourcePath, targetPath, overwrite: true);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(targetPath)
            {
                UseShellExecute = true
            });
            _notifications.ShowSuccess(Res("Dept_CatalogTitle"), Res("Dept_CatalogDownloaded"));
        }
        catch (Exception ex)
        {
            // A failure during the copy or the open shows the exception text, or a localized
            // message when that text is blank.
            _notifications.ShowError(Res("Dept_CatalogTitle"),
                string.IsNullOrWhiteSpace(ex.Message) ? Res("Dept_CatalogDownloadFailed") : ex.Message);
        }
    }

    [ObservableProperty]
    private bool _isSaveDeptInProgress;

    [RelayCommand]
    private void AddDeptMember(EmployeeRecord emp)
    {
        // Re-adding an item already in the list is ignored; the candidate list itself already
        // hides members by id.
        if (NewDeptMembers.Contains(emp)) return;
        NewDeptMembers.Add(emp);
        RefreshDeptCandidates();
        OnPropertyChanged(nameof(DeptMembersShowingInfo));
    }

    [RelayCommand]
    private void RemoveDeptMember(EmployeeRecord emp)
    {
        // Removing refreshes the candidates so the employee can be picked again.
        NewDeptMembers.Remove(emp);
        RefreshDeptCandidates();
        OnPropertyChanged(nameof(DeptMembersShowingInfo));
    }

    [RelayCommand]
    private async Task SaveNewDepartmentAsync()
    {
        // Nothing to save while the form is closed.
        if (!IsDeptFormVisible) return;

        MarkAllDeptFieldsTouched();
        // Once both fields are marked touched, a false HasNewDeptHeadError means a head is
        // selected, which is what the null-forgiving access below relies on.
        if (HasNewDeptNameError || HasNewDeptHeadError) return;

        var managerId = SelectedNewDeptHead!.Id;
        IsSaveDeptInProgress = true;
        SaveDeptError = string.Empty;

        try
        {
            if (_editingDepartmentId.HasValue)
            {
                // Resends the code, active flag and sort order captured when the department was
                // loaded, together with the edited name, trimmed description and manager.
                var updateDto = new UpdateDepartmentDto(
                    _editingDepartmentId.Value,
                    NewDeptName.Trim(),
                    _editingDepartmentCode,
                    string.IsNullOrWhiteSpace(NewDeptDescription) ? null : NewDeptDescription.Trim(),
                    null,
                    managerId,
                    _editingDepartmentIsActive,
                    _editingDepartmentSortOrder,
                    null);

                var updated = await _departmentService.UpdateDepartmentAsync(updateDto);
                if (updated is null)
                {
                    _notifications.ShowError("Department", "Failed to update department.");
                    return;
                }

                // The manager is always added to the member list sent to the sync call, so the
                // head ends up as a member of the department.
                var memberIds = NewDeptMembers.Select(m => m.Id).ToList();
                if (SelectedNewDeptHead is not null && !memberIds.Contains(SelectedNewDeptHead.Id))
                    memberIds.Add(SelectedNewDeptHead.Id);

                var syncedUpdate = await _departmentService.SyncDepartmentMembersAsync(updated.Id, memberIds);
                // A failed member sync is reported, but the local list is still updated and the
                // drawer still closes; the success notice is skipped.
                if (syncedUpdate is null)
                    _notifications.ShowError("Department", "Department saved, but members could not be updated.");

                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var existing = _allDepartments.FirstOrDefault(d => d.Id == updated.Id);
                    if (existing is not null)
                        _allDepartments[_allDepartments.IndexOf(existing)] = MapToDepartmentRecord(updated);
                    OnPropertyChanged(nameof(TotalDepartments));
                    OnPropertyChanged(nameof(TotalManagers));
                    OnPropertyChanged(nameof(TotalDeptMembers));
                    OnPropertyChanged(nameof(DepartmentHealth));
                    ApplyDeptFiltersAndLoad();
                    NotifyCloseDrawer();
                });

                if (syncedUpdate is not null)
                    _notifications.ShowSuccess("Department Updated", "Department has been saved.");
            }
            else
            {
                // Create mode generates a code from the name, since the form has no code field.
                var code = GenerateDepartmentCode(NewDeptName.Trim());
                var createDto = new CreateDepartmentDto(
                    NewDeptName.Trim(),
                    code,
                    string.IsNullOrWhiteSpace(NewDeptDescription) ? null : NewDeptDescription.Trim(),
                    null,
                    managerId,
                    _allDepartments.Count,
                    null);

                var created = await _departmentService.CreateDepartmentAsync(createDto);
                if (created is null)
                {
                    _notifications.ShowError("Department", "Failed to create department.");
                    return;
                }

                var memberIds = NewDeptMembers.Select(m => m.Id).ToList();
                // Same manager-as-member rule as in the update branch.
                if (!memberIds.Contains(managerId))
                    memberIds.Add(managerId);

                var synced = await _departmentService.SyncDepartmentMembersAsync(created.Id, memberIds);
                if (synced is null)
                    _notifications.ShowError("Department", "Department created, but members could not be assigned.");

                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    _allDepartments.Add(MapToDepartmentRecord(created));
                    OnPropertyChanged(nameof(TotalDepartments));
                    OnPropertyChanged(nameof(TotalManagers));
                    OnPropertyChanged(nameof(TotalDeptMembers));
                    OnPropertyChanged(nameof(DepartmentHealth));
                    ApplyDeptFiltersAndLoad();
                    NotifyCloseDrawer();
                });

                // A success notice is shown even when the sync failed, with text that repeats that
                // failure.
                _notifications.ShowSuccess("Department Created",
                    synced is null ? "Department created, but members could not be assigned." : "New department has been added.");
            }

            // After either branch succeeds, a server reload runs without being awaited, replacing
            // the locally patched rows.
            _ = LoadDepartmentsAsync();
        }
        catch (ApiException)
        {
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Department", ex.Message);
        }
        finally
        {
            IsSaveDeptInProgress = false;
        }
    }

    /// <summary>
    /// Builds a code of a prefix, a dash and six uppercase hex characters from a new GUID, capped
    /// at 50 characters.
    /// </summary>
    private static string GenerateDepartmentCode(string name)
    {
        var words = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string prefix;

        if (words.Length == 0)
        {
            prefix = "DEPT";
        }
        else if (words.Length == 1)
        {
            // One word keeps its first three ASCII letters or digits: "Finance" gives "FIN", "IT"
            // gives "IT", and "&&" falls back to "DEPT".
            var clean = new string(words[0].Where(char.IsAsciiLetterOrDigit).ToArray());
            prefix = clean.Length >= 3 ? clean[..3].ToUpperInvariant()
                   : clean.Length > 0  ? clean.ToUpperInvariant()
                   : "DEPT";
        }
        else
        {
            // Several words take the first ASCII letter or digit of each word; FirstOrDefault
            // yields '\0' for a word without one, and those are dropped. "Human Resources" gives
            // "HR", so the code is like "HR-1A2B3C".
            prefix = string.Concat(words.Select(w => w.FirstOrDefault(char.IsAsciiLetterOrDigit))
                          .Where(c => c != '\0')
                          .Select(char.ToUpperInvariant));
            if (string.IsNullOrEmpty(prefix)) prefix = "DEPT";
        }

        var suffix = Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();
        var raw    = $"{prefix}-{suffix}";
        // Only a long many-word prefix can push the code past 50 characters, in which case it is
        // cut.
        return raw.Length > 50 ? raw[..50] : raw;
    }

    /// <summary>
    /// Returns the drawer to an empty create state. The touched flags are cleared before the error
    /// properties are raised, so no validation message shows after the reset.
    /// </summary>
    private void ResetNewDeptForm()
    {
        _newDeptNameTouched = false;
        _newDeptHeadTouched = false;
        IsDeptFormVisible  = false;
        IsDeptViewOnlyMode = false;
        // Clearing the editing id puts the drawer back in create mode.
        _editingDepartmentId = null;
        _editingDepartmentCode = string.Empty;
        _editingDepartmentIsActive = true;
        _editingDepartmentSortOrder = 0;

        NewDeptName        = string.Empty;
        SaveDeptError      = string.Empty;
        OnPropertyChanged(nameof(NewDeptNameError));
        OnPropertyChanged(nameof(NewDeptHeadError));
        OnPropertyChanged(nameof(HasNewDeptNameError));
        OnPropertyChanged(nameof(HasNewDeptHeadError));
        SelectedNewDeptHead = null;
        NewDeptDescription = string.Empty;
        // Changing the search query can run RefreshDeptCandidates, which view mode no longer
        // blocks and which could refill the candidates, so the candidate list is cleared last.
        DeptMemberSearchQuery = string.Empty;
        NewDeptMembers.Clear();
        FilteredDeptCandidates.Clear();
    }

    [ObservableProperty]
    private string _deleteDepartmentName = string.Empty;

    [ObservableProperty]
    private bool _isDeleteConfirmOpen;

    [ObservableProperty]
    private bool _isDeletingDepartment;
    /// <summary>
    /// Id waiting for confirmation; null means no delete is pending, and the confirm command then
    /// does nothing.
    /// </summary>
    private Guid? _pendingDeleteDepartmentId;

    private void RefreshDeptCandidates()
    {
        // View mode shows members only, so the candidate list is left as it is.
        if (IsDeptViewOnlyMode) return;

        FilteredDeptCandidates.Clear();
        // Excludes employees already chosen as members, matched by id rather than by reference.
        var filtered = _employeesForDeptDrawer.AsEnumerable().Where(e => !NewDeptMembers.Any(m => m.Id == e.Id));
        if (!string.IsNullOrWhiteSpace(DeptMemberSearchQuery))
        {
            var term = DeptMemberSearchQuery.Trim().ToLowerInvariant();
            // Case-insensitive substring search on name or job title; with the search "an" and
            // candidates Ana, Ben and Dana, Ana and Dana remain.
            filtered = filtered.Where(e =>
                e.Name.ToLowerInvariant().Contains(term) ||
                e.JobTitle.ToLowerInvariant().Contains(term));
        }
        // At most the first 20 matches are shown, in the name order of the source list.
        foreach (var emp in filtered.Take(20)) FilteredDeptCandidates.Add(emp);
    }
}
