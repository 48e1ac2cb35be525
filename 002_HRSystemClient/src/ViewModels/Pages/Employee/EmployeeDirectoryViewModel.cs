/*
 * Backs an employee directory page: it holds the filter selections, fetches one server-side page
 * of employees at a time through the employee service, and offers page navigation, headcount
 * statistics, deletion with a confirmation step and CSV export. Any change to the search text,
 * department, status or employment type goes back to page 1, and any change of CurrentPage starts
 * LoadDirectoryAsync, so loads are driven by property-change callbacks. Each load takes a number
 * from _directoryLoadVersion and drops its results once a newer load has started. Status and type
 * choices are also kept as language-independent keys, so a language switch can relabel the option
 * lists without starting a reload.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.Employee;

public partial class EmployeeDirectoryViewModel : ObservableObject
{
    /// <summary>
    /// Rows per server page; also the divisor for TotalPages and the row range shown in
    /// PaginationInfo.
    /// </summary>
    private const int PageSize = 5;

    private readonly IEmployeeService _employeeService;
    private readonly ICsvExportService _csvExport;
    private readonly INotificationService _notifications;
    private readonly ISessionManager _sessionManager;
    /// <summary>
    /// Departments as last passed to SyncDepartmentsFromSelect; BuildEmployeeFilter finds the
    /// department id here by matching the selected display name.
    /// </summary>
    private List<DepartmentSelectDto> _departmentsForFilter = [];
    /// <summary>
    /// Incremented at the start of every LoadDirectoryAsync; a load whose captured number no longer
    /// matches is stale and stops applying results.
    /// </summary>
    private int _directoryLoadVersion;

    // ── Ressource-Helfer ───────────────────────────────────────────────────
    private static string Res(string key) => System.Windows.Application.Current.Resources[key] as string ?? key;

    public EmployeeDirectoryViewModel(
        IEmployeeService employeeService,
        ICsvExportService csvExport,
        INotificationService notifications,
        ISessionManager sessionManager)
    {
        _employeeService = employeeService;
        _csvExport = csvExport;
        _notifications = notifications;
        _sessionManager = sessionManager;

        // After a language switch, the resource-based pagination text is re-raised and the option
        // lists are rebuilt in the new language.
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(PaginationInfo));
            OnPropertyChanged(nameof(CanDeleteEmployee));
            RefreshLocalized();
        };
    }

    public ObservableCollection<EmployeeRecord> DisplayedEmployees { get; } = [];
    public ObservableCollection<string> Departments { get; } = [];
    /// <summary>
    /// Index 0 is the "all" entry; OnSelectedStatusChanged maps a chosen label back to a key by
    /// comparing it with the current resource text.
    /// </summary>
    public ObservableCollection<string> StatusOptions { get; } =
    [
        Res("Emp_AllStatus"), Res("Emp_Active"), Res("Emp_OnLeaveStatus"), Res("Emp_TerminatedStatus")
    ];
    public ObservableCollection<string> EmploymentTypeOptions { get; } =
    [
        Res("Emp_AllTypes"), Res("Emp_FullTime"), Res("Emp_PartTime"), Res("Emp_Contract")
    ];

    // ── Pagination-Seitenliste ─────────────────────────────────────────────

    public ObservableCollection<PageItem> PageItems { get; } = [];

    [ObservableProperty] private bool _isDirectoryLoading;
    [ObservableProperty] private string _directoryError = string.Empty;

    [ObservableProperty]
    private int _totalEmployees;
    [ObservableProperty]
    private int _activeEmployees;
    [ObservableProperty]
    private int _onLeaveCount;
    [ObservableProperty]
    private int _terminatedCount;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private string _selectedDepartment = Res("Att_AllDepartments");

    [ObservableProperty]
    private string _selectedStatus = Res("Emp_AllStatus");

    [ObservableProperty]
    private string _selectedEmploymentType = Res("Emp_AllTypes");

    /// <summary>
    /// Key for the selected status: "Active", "OnLeave", "Terminated", or empty for all;
    /// BuildEmployeeFilter reads it, and RefreshLocalized uses it to pick the relabeled selection.
    /// </summary>
    private string _selectedStatusKey = "";
    private string _selectedTypeKey = "";
    /// <summary>
    /// True when the selected department equals Departments[0]; recorded as a flag so the selection
    /// survives that entry being relabeled.
    /// </summary>
    private bool _isAllDepartments = true;
    /// <summary>
    /// Set while RefreshLocalized reassigns the selected labels, so the change callbacks update
    /// their keys without starting a reload.
    /// </summary>
    private bool _refreshingLocalized;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PaginationInfo))]
    [NotifyPropertyChangedFor(nameof(CanGoNextPage))]
    [NotifyPropertyChangedFor(nameof(CanGoPrevPage))]
    private int _currentPage = 1;
    /// <summary>
    /// Matching total reported by the last applied load; a plain field, so its dependents are
    /// notified by hand in LoadDirectoryAsync.
    /// </summary>
    private int _filteredTotal;

    [ObservableProperty] private bool _isDeleteConfirmOpen;
    [ObservableProperty] private string _deleteEmployeeName = string.Empty;
    [ObservableProperty] private bool _isDeletingEmployee;
    private Guid? _pendingDeleteEmployeeId;

    public bool CanDeleteEmployee =>
        PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Employees", "Delete");

    // ── Pagination-Properties ──────────────────────────────────────────────

    public int TotalPages => (int)Math.Ceiling(_filteredTotal / (double)PageSize);
    /// <summary>
    /// TotalPages rounds up: 12 matches give 12 / 5 = 2.4, so 3 pages; 0 matches give 0 pages, so
    /// on page 1 this is false.
    /// </summary>
    public bool CanGoNextPage => CurrentPage < TotalPages;
    public bool CanGoPrevPage => CurrentPage > 1;

    public string PaginationInfo
    {
        get
        {
            // With no matches the range text is replaced by the no-results resource, which also
            // avoids showing a range of 1 to 0.
            if (_filteredTotal == 0)
                return Res("Pagination_NoResults");
            // Example: page 3 of 12 matches gives from = 2 * 5 + 1 = 11 and to = min(15, 12) = 12,
            // so the last page shows rows 11 to 12.
            var from = (CurrentPage - 1) * PageSize + 1;
            var to = Math.Min(CurrentPage * PageSize, _filteredTotal);
            return string.Format(Res("Pagination_Showing"), from, to, _filteredTotal);
        }
    }

    /// <summary>Abteilungsfilter-Optionen aus der Abteilungsauswahl neu aufbauen.</summary>
    public void SyncDepartmentsFromSelect(IReadOnlyList<DepartmentSelectDto> departments)
    {
        // A null list is treated as empty; ToList keeps a copy taken at sync time.
        _departmentsForFilter = departments?.ToList() ?? [];
        Departments.Clear();
        // The "all departments" entry must stay first; OnSelectedDepartmentChanged and
        // RefreshLocalized both rely on index 0.
        Departments.Add(Res("Att_AllDepartments"));
        foreach (var d in _departmentsForFilter)
            Departments.Add(d.Name);
    }

    private void RefreshLocalized()
    {
        // The flag is cleared in finally, so a failure during relabeling cannot leave the filter
        // callbacks silenced.
        _refreshingLocalized = true;
        try
        {
            StatusOptions.Clear();
            StatusOptions.Add(Res("Emp_AllStatus"));
            StatusOptions.Add(Res("Emp_Active"));
            StatusOptions.Add(Res("Emp_OnLeaveStatus"));
            StatusOptions.Add(Res("Emp_TerminatedStatus"));
            // Clearing and refilling the list changes the label texts, so the selection is set
            // again from the stored key; the change callback recomputes the same key from the new
            // label.
            SelectedStatus = _selectedStatusKey switch
            {
                "Active" => Res("Emp_Active"),
                "OnLeave" => Res("Emp_OnLeaveStatus"),
                "Terminated" => Res("Emp_TerminatedStatus"),
                _ => Res("Emp_AllStatus")
            };
            EmploymentTypeOptions.Clear();
            EmploymentTypeOptions.Add(Res("Emp_AllTypes"));
            EmploymentTypeOptions.Add(Res("Emp_FullTime"));
            EmploymentTypeOptions.Add(Res("Emp_PartTime"));
            EmploymentTypeOptions.Add(Res("Emp_Contract"));
            SelectedEmploymentType = _selectedTypeKey switch
            {
                "FullTime" => Res("Emp_FullTime"),
                "PartTime" => Res("Emp_PartTime"),
                "Contract" => Res("Emp_Contract"),
                _ => Res("Emp_AllTypes")
            };
            // Abteilungsnamen bleiben in der sprachunabhängigen Auswahl gespeichert; nur der
            // „Alle Abteilungen"-Eintrag muss neu gelabelt werden.
            if (Departments.Count > 0)
            {
                // Only the label at index 0 changes; if it was selected, it is selected again by
                // its new text, and the callback still finds value equal to Departments[0].
                Departments[0] = Res("Att_AllDepartments");
                if (_isAllDepartments)
                    SelectedDepartment = Res("Att_AllDepartments");
            }
            // Asks each displayed record to raise its localized-change notification so its
            // language-dependent text is shown again.
            foreach (var e in DisplayedEmployees)
                e.RaiseLocalizedChanged();
        }
        finally { _refreshingLocalized = false; }
    }

    /// <summary>
    /// The guard inside repeats the CanExecute check for direct calls; LoadDirectoryAsync refreshes
    /// CanExecute after the total changes.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoNextPage))]
    private void NextDirectoryPage() { if (CurrentPage < TotalPages) CurrentPage++; }

    [RelayCommand(CanExecute = nameof(CanGoPrevPage))]
    private void PrevDirectoryPage() { if (CurrentPage > 1) CurrentPage--; }

    [RelayCommand]
    private void GoToPage(int page)
    {
        // Ignores pages out of range and the current page, so choosing the active page does not
        // reload.
        if (page >= 1 && page <= TotalPages && page != CurrentPage)
            CurrentPage = page;
    }

    /// <summary>Zum Mitarbeiterprofil in der Shell navigieren.</summary>
    [RelayCommand]
    private static void ViewProfile(EmployeeRecord employee) =>
        WeakReferenceMessenger.Default.Send(new NavigateToEmployeeProfileMessage(employee.Id));

    [RelayCommand]
    private void RequestDeleteEmployee(EmployeeRecord employee)
    {
        // Permission is checked again in ConfirmDeleteEmployeeAsync, where the session user is
        // read again.
        if (!CanDeleteEmployee)
        {
            _notifications.ShowError("Permission Denied", "You do not have permission to delete employees.");
            return;
        }

        // Records with an empty id are ignored without opening the dialog.
        if (employee.Id == Guid.Empty) return;
        _pendingDeleteEmployeeId = employee.Id;
        DeleteEmployeeName = employee.Name;
        IsDeleteConfirmOpen = true;
    }

    [RelayCommand]
    private void CancelDeleteEmployee()
    {
        // Resets all dialog state; also used after a successful delete and when permission fails
        // at confirm time.
        IsDeleteConfirmOpen = false;
        _pendingDeleteEmployeeId = null;
        DeleteEmployeeName = string.Empty;
        IsDeletingEmployee = false;
    }

    [RelayCommand]
    private async Task ConfirmDeleteEmployeeAsync()
    {
        // Returns silently when no delete was requested.
        if (_pendingDeleteEmployeeId is not { } employeeId) return;
        if (!CanDeleteEmployee)
        {
            _notifications.ShowError("Permission Denied", "You do not have permission to delete employees.");
            CancelDeleteEmployee();
            return;
        }
        IsDeletingEmployee = true;
        // The name is captured before CancelDeleteEmployee clears DeleteEmployeeName, so the
        // success message can still show it.
        var employeeName = DeleteEmployeeName;
        try
        {
            // On a false result the dialog stays open with the pending id kept; finally only
            // clears the busy flag.
            if (!await _employeeService.DeleteEmployeeAsync(employeeId))
            {
                _notifications.ShowError("Employees", "Failed to delete employee.");
                return;
            }

            // The row is removed on the UI thread before the reload; if it was the only row on the
            // last page, the reload then moves back one page.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var record = DisplayedEmployees.FirstOrDefault(e => e.Id == employeeId);
                if (record is not null) DisplayedEmployees.Remove(record);
                CancelDeleteEmployee();
            });
            _notifications.ShowSuccess("Employee Deleted", $"{employeeName} was deleted.");
            await LoadDirectoryAsync();
        }
        catch (ApiException ex)
        {
            // An API error with an empty message falls back to the generic text; in both error
            // branches the dialog stays open.
            _notifications.ShowError("Employees", string.IsNullOrWhiteSpace(ex.Message) ? "Failed to delete employee." : ex.Message);
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Employees", ex.Message);
        }
        finally
        {
            IsDeletingEmployee = false;
        }
    }

    [RelayCommand]
    private async Task ExportEmployeesAsync()
    {
        try
        {
            // The export keeps the current filters, but each request gets the page and page size
            // that PagedFetchHelper passes in, through the record's with copy.
            var baseFilter = BuildEmployeeFilter();
            var employees = await PagedFetchHelper.FetchAllAsync(
                (page, pageSize) => _employeeService.GetEmployeesAsync(baseFilter with { Page = page, PageSize = pageSize }));
            if (employees.Count == 0)
            {
                _notifications.ShowWarning("Export", "No employees to export.");
                return;
            }

            // Each row array must follow the header order; missing optional values become empty
            // strings and hire dates use yyyy-MM-dd.
            _csvExport.TrySaveCsv(
                "Export Employees",
                "employees.csv",
                new[] { "Name", "Employee ID", "Email", "Department", "Job Title", "Employment Type", "Status", "Hire Date" },
                employees.Select(e => new[]
                {
                    e.FullName,
                    e.EmployeeCode ?? string.Empty,
                    e.Email,
                    e.DepartmentName ?? string.Empty,
                    e.PositionTitle ?? string.Empty,
                    e.EmploymentTypeName,
                    e.EmploymentStatusName,
                    e.HireDate?.ToString("yyyy-MM-dd") ?? string.Empty
                }));
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Export", ex.Message);
        }
    }

    public async Task LoadDirectoryAsync()
    {
        // The number captured here is checked again after each await and inside each UI-thread
        // callback.
        var version = ++_directoryLoadVersion;
        IsDirectoryLoading = true;
        DirectoryError = string.Empty;
        try
        {
            EmployeeFilterDto filter;
            PagedResult<EmployeeListDto> result;
            try
            {
                filter = BuildEmployeeFilter();
                result = await _employeeService.GetEmployeesAsync(filter);
                // A newer load started during the request, so this result is discarded.
                if (version != _directoryLoadVersion) return;

                if (result is null)
                {
                    // With a null result an error is shown and the previously displayed page stays
                    // as it was.
                    await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => DirectoryError = "Failed to load employees.");
                    return;
                }

                var items = result.Items;
                var total = result.TotalCount;

                // Statistics are fetched before the list is updated; their failures are swallowed
                // inside, so they never stop the load.
                await LoadStatisticsAsync();
                if (version != _directoryLoadVersion) return;

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // Checked again on the UI thread because another load may have started while
                    // this callback was queued.
                    if (version != _directoryLoadVersion) return;
                    DisplayedEmployees.Clear();
                    foreach (var e in items)
                        DisplayedEmployees.Add(MapToEmployeeRecord(e));
                    _filteredTotal = total;
                    // If the current page lies past the last page (e.g. after a delete), move to the
                    // last page; the page change starts a new load.
                    if (CurrentPage > TotalPages && TotalPages > 0)
                    {
                        // Example: 11 matches on page 3, one deleted, leaves 10 matches and
                        // TotalPages 2, so page 2 is set; its callback starts a newer load, and
                        // this one returns without notifying. With 0 pages the current page is
                        // left unchanged.
                        CurrentPage = TotalPages;
                        return;
                    }
                    // TotalPages/CanGo*/PaginationInfo hängen von _filteredTotal ab,
                    // das sich gerade geändert hat — die Benachrichtigung muss nachgeholt
                    // werden, da _filteredTotal ein einfaches Feld ohne Benachrichtigung ist.
                    OnPropertyChanged(nameof(TotalPages));
                    OnPropertyChanged(nameof(PaginationInfo));
                    OnPropertyChanged(nameof(CanGoNextPage));
                    OnPropertyChanged(nameof(CanGoPrevPage));
                    NextDirectoryPageCommand.NotifyCanExecuteChanged();
                    PrevDirectoryPageCommand.NotifyCanExecuteChanged();
                    // Built after _filteredTotal is set, because the page list depends on
                    // TotalPages.
                    BuildPageItems();
                });
            }
            catch (ApiException ex)
            {
                // Errors from a stale load are dropped, so they cannot overwrite the state of a
                // newer load.
                if (version != _directoryLoadVersion) return;
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    DirectoryError = string.IsNullOrWhiteSpace(ex.Message) ? "Failed to load employees." : ex.Message);
            }
            catch (Exception ex)
            {
                if (version != _directoryLoadVersion) return;
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => DirectoryError = ex.Message);
            }
        }
        finally
        {
            // Only the newest load clears the busy flag, so overlapping loads keep the indicator
            // on until the latest one ends.
            if (version == _directoryLoadVersion)
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => IsDirectoryLoading = false);
        }
    }

    private async Task LoadStatisticsAsync()
    {
        try
        {
            // Unfiltered headcounts; a null result leaves the previous counts in place.
            var stats = await _employeeService.GetStatisticsAsync();
            if (stats is not null)
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    TotalEmployees = stats.TotalEmployees;
                    ActiveEmployees = stats.ActiveEmployees;
                    OnLeaveCount = stats.OnLeaveEmployees;
                    TerminatedCount = stats.TerminatedEmployees;
                });
            }
        }
        catch
        {
            // Ein Statistikfehler blockiert das Laden des Verzeichnisses nicht.
        }
    }

    private EmployeeFilterDto BuildEmployeeFilter()
    {
        // A name not found in the synced list (for example before SyncDepartmentsFromSelect) gives
        // a null id, meaning no department filter; with duplicate names the first match wins.
        Guid? departmentId = _isAllDepartments
            ? null
            : _departmentsForFilter.FirstOrDefault(d => d.Name == SelectedDepartment)?.Id;
        // "Active" filters by IsActive only, "OnLeave" and "Terminated" filter by EmploymentStatus
        // only, and an empty key sets neither.
        bool? isActive = _selectedStatusKey == "Active" ? true : null;
        EmploymentStatus? empStatus = _selectedStatusKey switch
        {
            "OnLeave" => EmploymentStatus.OnLeave,
            "Terminated" => EmploymentStatus.Terminated,
            _ => null
        };
        EmploymentType? empType = _selectedTypeKey switch
        {
            "FullTime" => EmploymentType.FullTime,
            "PartTime" => EmploymentType.PartTime,
            "Contract" => EmploymentType.Contract,
            _ => null
        };

        // Whitespace-only search means no search term; sorting is always by FullName ascending.
        return new EmployeeFilterDto(
            SearchTerm: string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim(),
            DepartmentId: departmentId,
            PositionId: null,
            EmploymentStatus: empStatus,
            EmploymentType: empType,
            HireDateFrom: null,
            HireDateTo: null,
            IsActive: isActive,
            Page: CurrentPage,
            PageSize: PageSize,
            SortBy: "FullName",
            SortDescending: false);
    }

    /// <summary>
    /// Missing code, department or position is shown as "—"; the enum values are converted to
    /// display text by EmploymentDisplay.
    /// </summary>
    private static EmployeeRecord MapToEmployeeRecord(EmployeeListDto dto) => new()
    {
        Id = dto.Id,
        Name = dto.FullName,
        Email = dto.Email,
        EmployeeId = dto.EmployeeCode ?? "—",
        Department = dto.DepartmentName ?? "—",
        JobTitle = dto.PositionTitle ?? "—",
        EmploymentType = ViewModels.Pages.EmployeeProfile.EmploymentDisplay.ToDisplayString(dto.EmploymentType),
        Status = ViewModels.Pages.EmployeeProfile.EmploymentDisplay.ToDisplayString(dto.EmploymentStatus),
        PhotoPath = dto.ProfilePictureUrl,
    };

    private void ResetToFirstPage()
    {
        // Setting CurrentPage to the value it already has raises no change callback, so on page 1
        // the load is started directly; both paths run the load without awaiting it.
        if (CurrentPage == 1)
            _ = LoadDirectoryAsync();
        else
            CurrentPage = 1;
    }

    // ── Partial-Callbacks: Neuladen bei Änderung des jeweiligen Filters ──

    partial void OnSearchTextChanged(string value) => ResetToFirstPage();

    partial void OnSelectedDepartmentChanged(string value)
    {
        // Recomputed on every change, including during relabeling, so the flag follows the current
        // text of index 0.
        _isAllDepartments = Departments.Count > 0 && value == Departments[0];
        if (!_refreshingLocalized)
            ResetToFirstPage();
    }

    partial void OnSelectedStatusChanged(string value)
    {
        // The label is compared with the current-language resources; the "all" label and any
        // unmatched label give the empty key.
        _selectedStatusKey = value == Res("Emp_Active") ? "Active"
            : value == Res("Emp_OnLeaveStatus") ? "OnLeave"
            : value == Res("Emp_TerminatedStatus") ? "Terminated" : "";
        if (!_refreshingLocalized)
            ResetToFirstPage();
    }

    partial void OnSelectedEmploymentTypeChanged(string value)
    {
        _selectedTypeKey = value == Res("Emp_FullTime") ? "FullTime"
            : value == Res("Emp_PartTime") ? "PartTime"
            : value == Res("Emp_Contract") ? "Contract" : "";
        if (!_refreshingLocalized)
            ResetToFirstPage();
    }

    /// <summary>
    /// Every page change starts a load without awaiting it; LoadDirectoryAsync handles its own
    /// errors.
    /// </summary>
    partial void OnCurrentPageChanged(int value) => _ = LoadDirectoryAsync();

    /// <summary>Seitenliste in der Tabellenansicht neu berechnen.</summary>
    private void BuildPageItems()
    {
        PageItems.Clear();
        var pages = TotalPages;
        // With zero or one page the list stays empty.
        if (pages <= 1) return;

        // Mehr als 7 Seiten: 1 · … · Umgebung der aktuellen Seite · … · letzte Seite.
        var logicalPages = new List<int?>();
        // Example with 10 pages: current 5 gives 1, gap, 4, 5, 6, gap, 10; current 2 gives 1, 2,
        // 3, gap, 10; current 10 gives 1, gap, 9, 10.
        if (pages <= 7)
        {
            for (var i = 1; i <= pages; i++)
                logicalPages.Add(i);
        }
        else
        {
            logicalPages.Add(1);
            if (CurrentPage > 3) logicalPages.Add(null);
            var from = Math.Max(2, CurrentPage - 1);
            var to = Math.Min(pages - 1, CurrentPage + 1);
            for (var i = from; i <= to; i++) logicalPages.Add(i);
            if (CurrentPage < pages - 2) logicalPages.Add(null);
            logicalPages.Add(pages);
        }

        // Null entries stand for gaps and are never marked as the current page.
        foreach (var p in logicalPages)
            PageItems.Add(new PageItem(p, p is not null && p == CurrentPage));
    }
}
