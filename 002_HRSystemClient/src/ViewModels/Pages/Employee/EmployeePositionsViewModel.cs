/*
 * Drives a paged, filterable list of job positions and a side drawer for creating, viewing,
 * editing, toggling and deleting them. LoadPositionsAsync fetches departments and positions and
 * keeps the mapped rows in a private list. ApplyPositionFiltersAndLoad then filters, sorts and
 * slices that list into the one page on screen and rebuilds the page-number strip. Filter and page
 * properties start that rebuild through their generated change callbacks, so any edit to the
 * backing list must be followed by ApplyPositionFiltersAndLoad and NotifyStatsChanged. The drawer
 * is opened and closed through messenger messages, and OpenPositionDrawerAsync fills the shared
 * form fields that SavePositionCoreAsync later turns into create or update DTOs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels.Pages.Employee;

public partial class EmployeePositionsViewModel : ObservableObject
{
    /// <summary>
    /// Rows per page, used by the page count, the "showing x–y" text and the Skip/Take slice; with
    /// 12 filtered rows there are 3 pages.
    /// </summary>
    private const int PageSize = 5;

    /// <summary>
    /// The injected services are assigned once in the constructor and never replaced.
    /// </summary>
    private readonly IPositionService _positionService;
    private readonly IDepartmentService _departmentService;
    private readonly INotificationService _notifications;
    private readonly ICsvExportService _csvExport;
    private readonly ISessionManager _sessionManager;

    // ── Permissions ───────────────────────────────────────────────────────────
    public bool CanCreatePosition =>
        PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Positions", "Create");

    // ── Backing list ──────────────────────────────────────────────────────────
    private readonly List<PositionRecord> _allPositions = [];

    // ── Displayed positions (one page) ────────────────────────────────────────
    public ObservableCollection<PositionRecord> DisplayedPositions { get; } = [];

    /// <summary>
    /// Entries for the numbered page strip; a null page number marks a gap and is built by
    /// BuildPositionPageItems.
    /// </summary>
    public ObservableCollection<PageItem> PositionPageItems { get; } = [];

    // ── Options ───────────────────────────────────────────────────────────────
    public ObservableCollection<DepartmentSelectDto> DepartmentOptions { get; } = [];

    /// <summary>
    /// The first argument of each option is the value SelectedStatusFilter holds, and
    /// GetFilteredPositions compares against "Active" and "Inactive" literally, so those strings
    /// must stay in sync; any other value, including "All Status", applies no status filter.
    /// </summary>
    public IReadOnlyList<LocalizedOption> StatusOptions { get; } =
    [
        new("All Status", "Emp_AllStatus"),
        new("Active",     "Emp_Active"),
        new("Inactive",   "Emp_Inactive")
    ];

    // ── Stats ─────────────────────────────────────────────────────────────────
    public int TotalPositions          => _allPositions.Count;
    /// <summary>
    /// These stats are computed from a plain List, which raises no change events, so the UI only
    /// refreshes them when NotifyStatsChanged is called.
    /// </summary>
    public int ActivePositions         => _allPositions.Count(p => p.IsActive);
    public int AssignedEmployees       => _allPositions.Sum(p => p.EmployeeCount);
    /// <summary>
    /// This is the number of department options loaded from the department service, not a count
    /// worked out from the positions.
    /// </summary>
    public int DepartmentsWithPositions => DepartmentOptions.Count;

    // ── Grid & error state ────────────────────────────────────────────────────
    [ObservableProperty] private bool _isPositionLoading;
    /// <summary>
    /// Holds the last load or save failure or validation message; ResetForm and each load or save
    /// clear it.
    /// </summary>
    [ObservableProperty] private string _positionError = string.Empty;

    // ── Filter — fires page-1-reset automatically via partial void callbacks ──
    [ObservableProperty] private string _positionSearchText = string.Empty;
    /// <summary>
    /// Null means no department filter; ClearDepartmentFilter sets it back to null.
    /// </summary>
    [ObservableProperty] private DepartmentSelectDto? _selectedDepartmentFilter;
    [ObservableProperty] private string _selectedStatusFilter = "All Status";

    /// <summary>
    /// A filter change can shrink the result set, so paging restarts at page 1 before the list is
    /// rebuilt.
    /// </summary>
    partial void OnPositionSearchTextChanged(string value) => ResetPositionToFirstPage();
    partial void OnSelectedDepartmentFilterChanged(DepartmentSelectDto? value) => ResetPositionToFirstPage();
    partial void OnSelectedStatusFilterChanged(string value) => ResetPositionToFirstPage();

    [RelayCommand]
    private void ClearDepartmentFilter() => SelectedDepartmentFilter = null;

    // ── Pagination — fires for next/prev/goTo automatically ──────────────────
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PositionPaginationInfo),
                              nameof(PositionCanGoNextPage),
                              nameof(PositionCanGoPrevPage))]
    private int _positionCurrentPage = 1;

    /// <summary>
    /// Every page change rebuilds the visible slice; this callback also serves the clamp step in
    /// ApplyPositionFiltersAndLoad.
    /// </summary>
    partial void OnPositionCurrentPageChanged(int value) => ApplyPositionFiltersAndLoad();

    /// <summary>
    /// The filtered row count from the last rebuild; it is a plain field, so the properties that
    /// depend on it are raised by hand in ApplyPositionFiltersAndLoad.
    /// </summary>
    private int _positionFilteredTotal;
    /// <summary>
    /// Rounds up so a partial last page counts, e.g. 11 rows give ceil(2.2) = 3 pages; 0 rows give
    /// 0 pages.
    /// </summary>
    public int PositionTotalPages =>
        (int)Math.Ceiling(_positionFilteredTotal / (double)PageSize);
    public bool PositionCanGoNextPage => PositionCurrentPage < PositionTotalPages;
    public bool PositionCanGoPrevPage => PositionCurrentPage > 1;
    public string PositionPaginationInfo
    {
        get
        {
            if (_positionFilteredTotal == 0) return Res("Pagination_NoResults");
            // Turns the page into a 1-based row range, e.g. page 3 of 12 rows gives from 11 and to
            // min(15, 12) = 12.
            int from = (PositionCurrentPage - 1) * PageSize + 1;
            int to   = Math.Min(PositionCurrentPage * PageSize, _positionFilteredTotal);
            return string.Format(Res("Pagination_ShowingPositions"), from, to, _positionFilteredTotal);
        }
    }

    /// <summary>
    /// CanExecute reads the filtered total, which does not notify, so ApplyPositionFiltersAndLoad
    /// calls NotifyCanExecuteChanged on this command and on the previous-page command.
    /// </summary>
    [RelayCommand(CanExecute = nameof(PositionCanGoNextPage))]
    private void NextPositionPage()
    {
        if (PositionCurrentPage < PositionTotalPages)
            PositionCurrentPage++;
    }

    [RelayCommand(CanExecute = nameof(PositionCanGoPrevPage))]
    private void PrevPositionPage()
    {
        if (PositionCurrentPage > 1)
            PositionCurrentPage--;
    }

    [RelayCommand]
    private void GoToPositionPage(int page)
    {
        // Out-of-range pages are ignored, and assigning the current page again would start no
        // reload.
        if (page >= 1 && page <= PositionTotalPages && page != PositionCurrentPage)
            PositionCurrentPage = page;
    }

    // ── Load ──────────────────────────────────────────────────────────────────
    public async Task LoadPositionsAsync()
    {
        // The loading flag stays set until the finally block, whether the fetch succeeds or
        // throws.
        IsPositionLoading = true;
        PositionError     = string.Empty;

        try
        {
            // Departments load first so that DepartmentOptions exists before rows are mapped and
            // before LoadForm looks up a department by id.
            var departments = await _departmentService.GetDepartmentsForSelectAsync();
            var positions   = await _positionService.GetAllPositionsAsync();

            // The observable collections are bound to the UI, so they are replaced on the
            // dispatcher; a null service result is treated as an empty list.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                DepartmentOptions.Clear();
                foreach (var d in departments ?? [])
                    DepartmentOptions.Add(d);

                _allPositions.Clear();
                foreach (var p in positions ?? [])
                    _allPositions.Add(MapToPositionRecord(p));

                // The rebuild comes after the full list is replaced, so filters, the page clamp
                // and the stats all see the new data.
                ApplyPositionFiltersAndLoad();
                NotifyStatsChanged();
            });
        }
        catch (ApiException)
        {
            // Interceptor handles API connectivity errors
        }
        catch (Exception ex)
        {
            // General failures are shown inline and as a notification; the list keeps whatever it
            // held before.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                PositionError = ex.Message;
                _notifications.ShowError("Positions", ex.Message);
            });
        }
        finally
        {
            // The flag is cleared on the dispatcher on every path, including the ApiException
            // path, which does nothing else.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(
                () =>
                {
                    IsPositionLoading = false;
                });
        }
    }

    // ── Drawer / Commands ─────────────────────────────────────────────────────
    [RelayCommand]
    private void RequestOpenCreatePositionDrawer()
    {
        // The permission is checked again here, so the drawer stays closed even if the command is
        // run while the user lacks the Create permission.
        if (!CanCreatePosition)
            return;

        // A null id with view-only false is the create request shape, matching the create branch
        // of OpenPositionDrawerAsync.
        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(
            new OpenCreatePositionDrawerMessage(null, false));
    }

    [RelayCommand]
    private void ExportPositions()
    {
        // The export uses every filtered row in title order, not just the visible page.
        var filteredPositions = GetFilteredPositions();

        // Null salary or experience values become empty cells, and salaries use two decimals in
        // the current culture, e.g. 1500 becomes "1500.00".
        _ = _csvExport.TrySaveCsv(
            dialogTitle: "Export Positions",
            defaultFileName: "positions.csv",
            headers: new[] { "Title", "Code", "Department", "Employees", "Min Salary", "Max Salary", "Currency", "Experience (Years)", "Status" },
            rows: filteredPositions.Select(p => new[]
            {
                p.Title,
                p.Code,
                p.DepartmentName,
                p.EmployeeCount.ToString(),
                p.MinSalary?.ToString("F2") ?? string.Empty,
                p.MaxSalary?.ToString("F2") ?? string.Empty,
                p.Currency,
                p.RequiredExperienceYears?.ToString() ?? string.Empty,
                p.IsActive ? "Active" : "Inactive"
            }));
    }

    [RelayCommand]
    private void ViewPosition(PositionRecord position)
    {
        // Sends the row id with the view-only flag set; EditPosition sends the same id with it
        // cleared.
        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(
            new OpenCreatePositionDrawerMessage(position.Id, true));
    }

    [RelayCommand]
    private void EditPosition(PositionRecord position)
    {
        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(
            new OpenCreatePositionDrawerMessage(position.Id, false));
    }

    [RelayCommand]
    private void CancelPositionEdit()
    {
        // Clearing both fields sets the drawer state to hidden, as IsPositionPanelVisible needs
        // one of them.
        SelectedPosition  = null;
        IsEditingPosition = false;
        ResetForm();
        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(
            new CloseCreatePositionDrawerMessage());
    }

    /// <summary>
    /// With no id the form is reset for a new position and given a server-generated code; with an
    /// id the row is taken from the local list, or fetched again if it is not there, and loaded
    /// into the form.
    /// </summary>
    public async Task OpenPositionDrawerAsync(Guid? positionId = null, bool isViewOnly = false)
    {
        // The form is cleared first so no values from a previously open position remain in a new
        // or failed drawer.
        ResetForm();
        SelectedPosition  = null;
        IsEditingPosition = !isViewOnly;

        if (positionId is null)
        {
            try
            {
                // A failed code request leaves PositionCode empty; saving still trims and sends
                // it.
                var nextCode = await _positionService.GetNextPositionCodeAsync();
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    PositionCode = nextCode ?? string.Empty;
                });
            }
            catch (ApiException)
            {
                // Interceptor handles API connectivity errors
            }
            catch (Exception)
            {
                // Leave code blank if generation fails
            }
            return;
        }

        // The cached list is tried first to avoid a round trip; only a miss calls the service for
        // all positions again.
        var position = _allPositions.FirstOrDefault(p => p.Id == positionId.Value);
        if (position is null)
        {
            var positions = await _positionService.GetAllPositionsAsync();
            var dto = positions?.FirstOrDefault(p => p.Id == positionId.Value);
            position = dto is not null ? MapToPositionRecord(dto) : null;
        }

        // If the id matches nothing on either source, the user is told and the drawer is closed
        // instead of showing an empty form.
        if (position is null)
        {
            _notifications.ShowError("Positions", "Position not found.");
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(
                new CloseCreatePositionDrawerMessage());
            return;
        }

        // IsEditingPosition is set again together with SelectedPosition so the derived drawer
        // properties settle on view or edit mode at the same moment.
        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
        {
            SelectedPosition  = position;
            IsEditingPosition = !isViewOnly;
            LoadForm(position);
        });
    }

    [RelayCommand]
    private async Task DeletePositionAsync(PositionRecord position)
    {
        try
        {
            // A false result means the server refused; nothing local changes in that case.
            var deleted = await _positionService.DeletePositionAsync(position.Id);
            if (!deleted)
            {
                _notifications.ShowError("Positions", "Failed to delete position.");
                return;
            }

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // The row is removed locally rather than reloading everything, so the list matches
                // the server without another fetch.
                _allPositions.Remove(position);

                // If the deleted row is open in the drawer, the drawer is reset and closed so it
                // cannot save a position that no longer exists.
                if (SelectedPosition?.Id == position.Id)
                    CancelPositionEdit();

                // The rebuild moves back to the last page if deleting emptied the current one.
                ApplyPositionFiltersAndLoad();
                NotifyStatsChanged();
            });

            _notifications.ShowSuccess("Position Deleted", $"{position.Title} was deleted.");
        }
        catch (ApiException)
        {
            // Interceptor handles API connectivity errors
        }
        catch (Exception ex) { _notifications.ShowError("Positions", ex.Message); }
    }

    [RelayCommand]
    private async Task TogglePositionActiveAsync(PositionRecord position)
    {
        // The update is built from the form fields, so the form is filled from the row first.
        LoadForm(position);
        // Passing the row itself as existing makes this an update, and the active flag sent is the
        // row's current IsActive value.
        await SavePositionCoreAsync(position, position.IsActive);
    }

    [RelayCommand]
    private async Task SavePositionAsync()
    {
        // Validation writes to PositionError and returns before any service call or busy flag
        // change.
        if (string.IsNullOrWhiteSpace(PositionTitle))
        {
            PositionError = "Position title is required.";
            return;
        }

        // Only checked when both bounds are present, e.g. min 5000 and max 4000 is rejected while
        // min 5000 with no max is allowed.
        if (MinSalary.HasValue && MaxSalary.HasValue && MinSalary > MaxSalary)
        {
            PositionError = "Min salary cannot be greater than max salary.";
            return;
        }

        // SelectedPosition is null in create mode, which makes SavePositionCoreAsync create
        // instead of update.
        await SavePositionCoreAsync(SelectedPosition, IsActive);
    }
    /// <summary>
    /// Builds a create DTO when existing is null and an update DTO otherwise, both from the current
    /// form fields; optional text fields that are blank are sent as null, and the returned DTO is
    /// merged into the local list by id.
    /// </summary>
    private async Task SavePositionCoreAsync(PositionRecord? existing, bool isActive)
    {
        IsSavePositionInProgress = true;
        PositionError     = string.Empty;

        try
        {
            var saved = existing is null
                ? await _positionService.CreatePositionAsync(new CreatePositionDto(
                    PositionTitle.Trim(),
                    PositionCode.Trim(),
                    string.IsNullOrWhiteSpace(PositionDescription) ? null : PositionDescription.Trim(),
                    SelectedPositionDepartment?.Id,
                    MinSalary,
                    MaxSalary,
                    string.IsNullOrWhiteSpace(Currency) ? null : Currency.Trim(),
                    string.IsNullOrWhiteSpace(Qualifications) ? null : Qualifications.Trim(),
                    RequiredExperienceYears))
                : await _positionService.UpdatePositionAsync(new UpdatePositionDto(
                    existing.Id,
                    PositionTitle.Trim(),
                    PositionCode.Trim(),
                    string.IsNullOrWhiteSpace(PositionDescription) ? null : PositionDescription.Trim(),
                    SelectedPositionDepartment?.Id,
                    MinSalary,
                    MaxSalary,
                    string.IsNullOrWhiteSpace(Currency) ? null : Currency.Trim(),
                    isActive,
                    string.IsNullOrWhiteSpace(Qualifications) ? null : Qualifications.Trim(),
                    RequiredExperienceYears));

            // A null result is reported as a failed save, and the drawer stays open with the form
            // intact.
            if (saved is null)
            {
                _notifications.ShowError("Positions", "Failed to save position.");
                return;
            }

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var positionRecord = MapToPositionRecord(saved);
                // Matching by id adds a newly created position or replaces the stale row in place,
                // so there are no duplicates.
                var index = _allPositions.FindIndex(p => p.Id == saved.Id);
                if (index < 0)
                    _allPositions.Add(positionRecord);
                else
                    _allPositions[index] = positionRecord;

                // The drawer switches to view mode on the saved record, and the form reloads from
                // the server's version.
                SelectedPosition  = positionRecord;
                IsEditingPosition = false;
                LoadForm(positionRecord);
                ApplyPositionFiltersAndLoad();
                NotifyStatsChanged();
            });

            // The close message goes out only after a successful save; errors keep the drawer
            // open.
            _notifications.ShowSuccess("Position Saved", $"{saved.Title} has been saved.");
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(
                new CloseCreatePositionDrawerMessage());
        }
        catch (ApiException)
        {
            // Interceptor handles API connectivity errors
        }
        catch (Exception ex)
        {
            PositionError = ex.Message;
            _notifications.ShowError("Positions", ex.Message);
        }
        finally
        {
            // The busy flag is cleared on every path, including early returns and swallowed
            // ApiException.
            IsSavePositionInProgress = false;
        }
    }

    // ── Drawer state ──────────────────────────────────────────────────────────
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPositionPanelVisible),
                              nameof(IsPositionViewOnly),
                              nameof(IsCreatingPosition),
                              nameof(PositionDrawerTitle))]
    private PositionRecord? _selectedPosition;

    /// <summary>
    /// The four derived properties depend on both drawer fields, so each field raises all of them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPositionPanelVisible),
                              nameof(IsPositionViewOnly),
                              nameof(IsCreatingPosition),
                              nameof(PositionDrawerTitle))]
    private bool _isEditingPosition;

    /// <summary>
    /// State table: no selection with editing means create; a selection without editing means view;
    /// a selection with editing means edit; neither means the panel is hidden.
    /// </summary>
    public bool IsPositionPanelVisible => IsEditingPosition || SelectedPosition is not null;
    public bool IsPositionViewOnly     => SelectedPosition is not null && !IsEditingPosition;
    public bool IsCreatingPosition     => SelectedPosition is null && IsEditingPosition;
    /// <summary>
    /// In create or edit mode the title depends only on whether a record is selected.
    /// </summary>
    public string PositionDrawerTitle  => Res(IsPositionViewOnly ? "Pos_Details" : (SelectedPosition is null ? "Pos_Create" : "Pos_Edit"));

    [ObservableProperty]
    private bool _isSavePositionInProgress;

    /// <summary>
    /// Turns a view-mode drawer into edit mode while keeping the same selected row.
    /// </summary>
    [RelayCommand]
    private void EnablePositionEditMode() { IsEditingPosition = true; }

    // ── Form fields ───────────────────────────────────────────────────────────
    [ObservableProperty] private string _positionTitle       = string.Empty;
    [ObservableProperty] private string _positionCode        = string.Empty;
    [ObservableProperty] private string _positionDescription = string.Empty;
    [ObservableProperty] private DepartmentSelectDto? _selectedPositionDepartment;
    [ObservableProperty] private decimal? _minSalary;
    [ObservableProperty] private decimal? _maxSalary;
    /// <summary>
    /// The default currency here matches the fallback used in ResetForm and MapToPositionRecord.
    /// </summary>
    [ObservableProperty] private string _currency            = "EGP";
    [ObservableProperty] private string _qualifications      = string.Empty;
    [ObservableProperty] private int? _requiredExperienceYears;
    [ObservableProperty] private bool _isActive              = true;

    // ── Helpers ───────────────────────────────────────────────────────────────
    private void LoadForm(PositionRecord position)
    {
        PositionTitle          = position.Title;
        PositionCode           = position.Code;
        PositionDescription    = position.Description;
        // The department is matched by id against DepartmentOptions, so it stays null if the
        // options are not loaded or the department is missing.
        SelectedPositionDepartment =
            DepartmentOptions.FirstOrDefault(d => d.Id == position.DepartmentId);
        MinSalary              = position.MinSalary;
        MaxSalary              = position.MaxSalary;
        Currency               = position.Currency;
        Qualifications         = position.Qualifications;
        RequiredExperienceYears = position.RequiredExperienceYears;
        IsActive               = position.IsActive;
    }

    private void ResetForm()
    {
        PositionTitle              = string.Empty;
        PositionCode               = string.Empty;
        PositionDescription        = string.Empty;
        SelectedPositionDepartment = null;
        MinSalary                  = null;
        MaxSalary                  = null;
        Currency                   = "EGP";
        Qualifications             = string.Empty;
        RequiredExperienceYears    = null;
        IsActive                   = true;
        PositionError              = string.Empty;
    }

    /// <summary>
    /// Setting the page to its current value raises no change callback, so page 1 needs an explicit
    /// rebuild; any other page is reset and the callback rebuilds.
    /// </summary>
    private void ResetPositionToFirstPage()
    {
        if (PositionCurrentPage == 1)
            ApplyPositionFiltersAndLoad();
        else
            PositionCurrentPage = 1;   // fires OnPositionCurrentPageChanged → reload
    }

    private List<PositionRecord> GetFilteredPositions()
    {
        IEnumerable<PositionRecord> query = _allPositions;

        // Search is case-insensitive through invariant lowercasing and matches title, code or
        // department name, e.g. "eng" finds "Engineer".
        if (!string.IsNullOrWhiteSpace(PositionSearchText))
        {
            var term = PositionSearchText.Trim().ToLowerInvariant();
            query = query.Where(p =>
                p.Title.ToLowerInvariant().Contains(term) ||
                p.Code.ToLowerInvariant().Contains(term) ||
                p.DepartmentName.ToLowerInvariant().Contains(term));
        }

        if (SelectedDepartmentFilter is not null)
            query = query.Where(p => p.DepartmentId == SelectedDepartmentFilter.Id);

        if (SelectedStatusFilter == "Active")
            query = query.Where(p => p.IsActive);
        else if (SelectedStatusFilter == "Inactive")
            query = query.Where(p => !p.IsActive);

        // Sorting by title gives a stable order for paging and export.
        return query.OrderBy(p => p.Title).ToList();
    }

    /// <summary>
    /// Rebuilds everything shown: filtered count, paging flags, command states, the visible slice
    /// and the page strip.
    /// </summary>
    private void ApplyPositionFiltersAndLoad()
    {
        var filtered = GetFilteredPositions();
        // The count has to be stored before the clamp check, since PositionTotalPages reads it.
        _positionFilteredTotal = filtered.Count;
        // If the current page lies past the last page (e.g. after a delete), move to the last
        // page; the page change applies the filters again.
        if (PositionCurrentPage > PositionTotalPages && PositionTotalPages > 0)
        {
            PositionCurrentPage = PositionTotalPages;
            return;
        }

        // These raises are needed because the properties derive from the plain count field set
        // above.
        OnPropertyChanged(nameof(PositionTotalPages));
        OnPropertyChanged(nameof(PositionPaginationInfo));
        OnPropertyChanged(nameof(PositionCanGoNextPage));
        OnPropertyChanged(nameof(PositionCanGoPrevPage));
        NextPositionPageCommand.NotifyCanExecuteChanged();
        PrevPositionPageCommand.NotifyCanExecuteChanged();

        // Takes the slice for the current page, e.g. page 2 skips 5 rows and takes up to 5.
        var page = filtered
            .Skip((PositionCurrentPage - 1) * PageSize)
            .Take(PageSize)
            .ToList();

        DisplayedPositions.Clear();
        foreach (var item in page)
            DisplayedPositions.Add(item);
        BuildPositionPageItems();
    }

    /// <summary>
    /// Up to 7 pages are all listed; beyond that the strip keeps the first and last pages and the
    /// neighbours of the current page, with null gaps; for 10 pages on page 5 it gives 1, gap, 4,
    /// 5, 6, gap, 10.
    /// </summary>
    private void BuildPositionPageItems()
    {
        PositionPageItems.Clear();
        int total = PositionTotalPages;
        // A single page or no results needs no strip.
        if (total <= 1) return;
        var rawItems = new List<int?>();
        if (total <= 7)
        {
            for (int i = 1; i <= total; i++) rawItems.Add(i);
        }
        else
        {
            rawItems.Add(1);
            // A leading gap is added only when page 2 is not already a neighbour of the current
            // page.
            if (PositionCurrentPage > 3) rawItems.Add(null);
            int from = Math.Max(2, PositionCurrentPage - 1);
            int to   = Math.Min(total - 1, PositionCurrentPage + 1);
            for (int i = from; i <= to; i++) rawItems.Add(i);
            // A trailing gap is added only when the page before last is not already a neighbour.
            if (PositionCurrentPage < total - 2) rawItems.Add(null);
            rawItems.Add(total);
        }
        // Gap entries never compare equal to the current page, so they are never marked current.
        foreach (var item in rawItems)
            PositionPageItems.Add(new PageItem(item, item == PositionCurrentPage));
    }

    /// <summary>
    /// Fills in display defaults: null text becomes empty, a missing department name becomes a
    /// dash, and blank currency falls back to the default currency.
    /// </summary>
    private static PositionRecord MapToPositionRecord(PositionDto dto) => new()
    {
        Id                     = dto.Id,
        Title                  = dto.Title,
        Code                   = dto.Code,
        Description            = dto.Description ?? string.Empty,
        DepartmentId           = dto.DepartmentId,
        DepartmentName         = dto.DepartmentName ?? "—",
        MinSalary              = dto.MinSalary,
        MaxSalary              = dto.MaxSalary,
        Currency               = string.IsNullOrWhiteSpace(dto.Currency) ? "EGP" : dto.Currency,
        Qualifications         = dto.Qualifications ?? string.Empty,
        RequiredExperienceYears = dto.RequiredExperienceYears,
        EmployeeCount          = dto.EmployeeCount,
        IsActive               = dto.IsActive
    };

    // ── Notify computed properties changed ────────────────────────────────────
    private void NotifyStatsChanged()
    {
        // Called after every change to the backing list or department options, since the stats
        // have no other change signal.
        OnPropertyChanged(nameof(TotalPositions));
        OnPropertyChanged(nameof(ActivePositions));
        OnPropertyChanged(nameof(AssignedEmployees));
        OnPropertyChanged(nameof(DepartmentsWithPositions));
    }

    private static string Res(string key)
    {
        // A missing key or a non-string resource falls back to the key itself, so the UI shows the
        // key rather than null.
        return System.Windows.Application.Current.Resources[key] as string ?? key;
    }

    public EmployeePositionsViewModel(
        IPositionService positionService,
        IDepartmentService departmentService,
        INotificationService notifications,
        ICsvExportService csvExport,
        ISessionManager sessionManager)
    {
        _positionService   = positionService;
        _departmentService = departmentService;
        _notifications     = notifications;
        _csvExport         = csvExport;
        _sessionManager    = sessionManager;

        // Language changes refresh the localized computed strings, the permission flag and each
        // status option's display text.
        LocalizationManager.LanguageChanged += (_, _) => OnPropertyChanged(nameof(PositionPaginationInfo));
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(PositionPaginationInfo));
            OnPropertyChanged(nameof(PositionDrawerTitle));
            OnPropertyChanged(nameof(CanCreatePosition));
            foreach (var item in StatusOptions) item.RefreshDisplay();
        };
    }
}
