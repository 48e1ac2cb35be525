/*
 * Drives an audit-log tab: search text, filter pickers and the page number feed server-side paged
 * queries, and the results become display rows with preformatted text and colours. LoadAsync fills
 * the admin-user picker first and then fetches a page. After that, any change to the search text
 * or a filter resets to page 1 and refetches, while the paging commands move within the last known
 * page count. CSV export reapplies the same filters across all pages. Listing failures keep the
 * rows already shown, and export failures appear as notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages;

public partial class AuditLogsTabViewModel : ObservableObject
{
    private readonly IAuditLogService _auditLogService;
    private readonly ICsvExportService _csvExport;
    private readonly INotificationService _notifications;

    // ── Filters ──
    [ObservableProperty] private AuditLogUserDto? _selectedAdminUser;
    [ObservableProperty] private string _selectedDate;
    [ObservableProperty] private string _selectedModule;

    /// <summary>
    /// After loading, the first item is an "All" entry whose Id is Guid.Empty, which the fetch
    /// methods translate into "no admin filter".
    /// </summary>
    public ObservableCollection<AuditLogUserDto> AdminUsers { get; } = new();
    public ObservableCollection<string> Dates { get; } = new()
        { "All", "Today", "Last 7 days", "Last 30 days", "Custom range" };
    public ObservableCollection<string> Modules { get; } = new()
        { "All", "Employees", "Payroll", "Settings", "Recruitment", "Attendance" };

    // ── Paging ──
    [ObservableProperty] private string _searchText = string.Empty;
    /// <summary>
    /// Pages are 1-based; TotalPages and TotalCount come from the last successful fetch and bound
    /// NextPage.
    /// </summary>
    [ObservableProperty] private int _currentPage = 1;
    [ObservableProperty] private int _totalPages = 1;
    [ObservableProperty] private int _totalCount;

    // ── Logs ──
    public ObservableCollection<AuditLogEntry> Logs { get; } = new();

    public AuditLogsTabViewModel(IAuditLogService auditLogService, ICsvExportService csvExport, INotificationService notifications)
    {
        _auditLogService = auditLogService;
        _csvExport = csvExport;
        _notifications = notifications;
    }

    public async Task LoadAsync()
    {
        await LoadAdminUsersAsync();
        await FetchLogsAsync();
    }

    private async Task LoadAdminUsersAsync()
    {
        try
        {
            // Setting SelectedAdminUser below raises its change handler, which starts a fetch of
            // its own before LoadAsync runs FetchLogsAsync.
            var users = await _auditLogService.GetAuditLogUsersAsync();
            AdminUsers.Clear();
            AdminUsers.Add(new AuditLogUserDto(Guid.Empty, "All"));
            if (users != null)
            {
                // Users are sorted by name locally so the picker order does not depend on server
                // order; a null list leaves only the "All" entry.
                foreach (var u in users.OrderBy(u => u.Name))
                    AdminUsers.Add(u);
            }
            SelectedAdminUser = AdminUsers.FirstOrDefault();
        }
        catch
        {
            // On any failure the picker still gets the "All" entry, so a selection exists and
            // unfiltered fetches can run.
            AdminUsers.Clear();
            AdminUsers.Add(new AuditLogUserDto(Guid.Empty, "All"));
            SelectedAdminUser = AdminUsers.First();
        }
    }

    private async Task FetchLogsAsync()
    {
        try
        {
            // The "All" choices and the Guid.Empty user map to null so that filter is not applied;
            // blank search text is likewise sent as null.
            var moduleFilter = SelectedModule == "All" ? null : SelectedModule;
            var dateFilter = SelectedDate == "All" ? null : SelectedDate;
            var adminIdFilter = SelectedAdminUser?.Id == Guid.Empty ? null : SelectedAdminUser?.Id;

            var result = await _auditLogService.GetAuditLogsAsync(
                string.IsNullOrWhiteSpace(SearchText) ? null : SearchText,
                moduleFilter,
                dateFilter,
                adminIdFilter,
                CurrentPage,
                20);

            // A null result returns before Logs.Clear, so the previous page stays on screen.
            if (result == null) return;

            Logs.Clear();
            foreach (var log in result.Items)
            {
                // Each server item becomes a display row: timestamp split into date and
                // millisecond time, module upper-cased, and placeholders for missing initials or
                // IP address.
                Logs.Add(new AuditLogEntry
                {
                    DateText = log.Timestamp.ToString("MMM dd, yyyy"),
                    TimeText = log.Timestamp.ToString("HH:mm:ss.fff"),
                    Initials = log.UserInitials ?? "??",
                    AvatarBg = "#DBE1FF",
                    AvatarFg = "#004AC6",
                    UserName = log.UserName,
                    ActionDot = GetActionColor(log.Action),
                    ActionText = log.Action,
                    Module = log.Entity.ToUpperInvariant(),
                    IpAddress = log.IpAddress ?? "N/A"
                });
            }

            TotalPages = result.TotalPages;
            TotalCount = result.TotalCount;
        }
        catch
        {
            // Leave existing data on fetch error
        }
    }

    /// <summary>
    /// Checks run in order and match substrings case-insensitively, so the first hit wins:
    /// "DeleteUser" is red, "UpdateAddress" is amber (Update is tested before Add), "AddEmployee"
    /// is green, and "Login" falls through to grey.
    /// </summary>
    private static string GetActionColor(string action)
    {
        if (action.Contains("Delete", StringComparison.OrdinalIgnoreCase)) return "#BA1A1A";
        if (action.Contains("Update", StringComparison.OrdinalIgnoreCase) ||
            action.Contains("Change", StringComparison.OrdinalIgnoreCase)) return "#943700";
        if (action.Contains("Create", StringComparison.OrdinalIgnoreCase) ||
            action.Contains("Add", StringComparison.OrdinalIgnoreCase)) return "#15803D";
        return "#737686";
    }

    /// <summary>
    /// These handlers return to page 1 because the old page number may not exist under the new
    /// filter; the fetch is not awaited, and FetchLogsAsync catches its own errors.
    /// </summary>
    partial void OnSearchTextChanged(string value) { CurrentPage = 1; _ = FetchLogsAsync(); }
    partial void OnSelectedAdminUserChanged(AuditLogUserDto? value) { CurrentPage = 1; _ = FetchLogsAsync(); }
    partial void OnSelectedDateChanged(string value) { CurrentPage = 1; _ = FetchLogsAsync(); }
    partial void OnSelectedModuleChanged(string value) { CurrentPage = 1; _ = FetchLogsAsync(); }

    [RelayCommand]
    private async Task GoToPage(string page)
    {
        // The page arrives as command text; non-numeric input leaves the current page and rows
        // unchanged.
        if (int.TryParse(page, out var pageNum))
        {
            CurrentPage = pageNum;
            await FetchLogsAsync();
        }
    }

    [RelayCommand]
    private async Task PrevPage()
    {
        // Both paging commands do nothing at the edges, so page 1 and TotalPages are not crossed.
        if (CurrentPage > 1)
        {
            CurrentPage--;
            await FetchLogsAsync();
        }
    }

    [RelayCommand]
    private async Task NextPage()
    {
        if (CurrentPage < TotalPages)
        {
            CurrentPage++;
            await FetchLogsAsync();
        }
    }

    [RelayCommand]
    private async Task DownloadCsvAsync()
    {
        try
        {
            var moduleFilter = SelectedModule == "All" ? null : SelectedModule;
            var dateFilter = SelectedDate == "All" ? null : SelectedDate;
            var adminIdFilter = SelectedAdminUser?.Id == Guid.Empty ? null : SelectedAdminUser?.Id;

            // The export reuses the on-screen filters but ignores the current page: it reads every
            // page at the largest size the server allows.
            var items = await PagedFetchHelper.FetchAllAsync(async (page, pageSize) =>
                (await _auditLogService.GetAuditLogsAsync(
                    string.IsNullOrWhiteSpace(SearchText) ? null : SearchText,
                    moduleFilter,
                    dateFilter,
                    adminIdFilter,
                    page,
                    pageSize))!);

            // An empty result set shows a warning and writes no file.
            if (items.Count == 0)
            {
                _notifications.ShowWarning("Export", "No audit logs to export.");
                return;
            }

            // CSV rows differ from the on-screen rows: ISO date, seconds-only time, the module as
            // stored rather than upper-cased, empty strings for missing values, and an extra
            // Details column.
            _csvExport.TrySaveCsv("Export Audit Logs", "audit-logs.csv",
                new[] { "Date", "Time", "User", "Action", "Module", "IP Address", "Details" },
                items.Select(item => new[]
                {
                    item.Timestamp.ToString("yyyy-MM-dd"),
                    item.Timestamp.ToString("HH:mm:ss"),
                    item.UserName,
                    item.Action,
                    item.Entity,
                    item.IpAddress ?? string.Empty,
                    item.Details ?? string.Empty
                }));
        }
        catch (Exception ex)
        {
            // Any exception from fetching or saving, including a null page result, is reported
            // with its message instead of being swallowed as the listing path does.
            _notifications.ShowError("Export", ex.Message);
        }
    }
}

/// <summary>
/// Display-only row for the log grid: every value is a ready-made string, with colours given as hex
/// codes that the view model fills in.
/// </summary>
public class AuditLogEntry
{
    public string DateText { get; set; } = string.Empty;
    public string TimeText { get; set; } = string.Empty;
    public string Initials { get; set; } = string.Empty;
    public string AvatarBg { get; set; } = "#DBE1FF";
    public string AvatarFg { get; set; } = "#004AC6";
    public string UserName { get; set; } = string.Empty;
    public string ActionDot { get; set; } = "#737686";
    public string ActionText { get; set; } = string.Empty;
    public string Module { get; set; } = string.Empty;
    public string IpAddress { get; set; } = string.Empty;
}
