/*
 * Drives three dialogs on the leaves page: editing an existing leave request, adding a comment,
 * and creating a new leave entry. Each dialog has its own open flag, and every change to one of
 * them re-raises LeavesActiveDialogHost, which is this view model while any dialog is open and
 * null otherwise. Editing fetches request details from the leave service, sends an update DTO and
 * then asks the refresh coordinator to reload. The comment dialog can temporarily replace the edit
 * dialog and hand control back when cancelled. Adding an entry loads an employee list on open,
 * filters it as a name is typed, requires a suggestion to be picked, creates the request and
 * refreshes dashboard, requests and calendar.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

/// <summary>
/// Dialogs for the Leaves page (edit request, add comment, add leave entry).
/// </summary>
public partial class LeavesDialogsViewModel : ObservableObject
{
    private readonly IEmployeeService _employeeService;
    private readonly ILeaveService _leaveService;
    private readonly ILeavesRefreshCoordinator _refreshCoordinator;
    private readonly INotificationService _notifications;

    public LeavesDialogsViewModel(
        IEmployeeService employeeService,
        ILeaveService leaveService,
        ILeavesRefreshCoordinator coordinator,
        INotificationService notifications)
    {
        _employeeService = employeeService;
        _leaveService = leaveService;
        _refreshCoordinator = coordinator;
        _notifications = notifications;
        // Matches the first entry of EditLeaveTypeOptions and the Annual fallback used by
        // MapLeaveTypeDisplayToCategory.
        _editLeaveType = "Annual Leave";
        _editReason = string.Empty;
        EditLeaveTypeOptions = new ObservableCollection<string>
        {
            "Annual Leave", "Sick Leave", "Maternity Leave", "Personal Leave"
        };
        _commentText = string.Empty;
        _newLeaveEmployeeName = string.Empty;
        _newLeaveNotes = string.Empty;
        _allEmployeesForSelect = new List<EmployeeSelectDto>();
        EmployeeSearchResults = new ObservableCollection<EmployeeSelectDto>();
    }

    /// <summary>Business days between edit start/end (inclusive).</summary>
    public string EditDurationText
    {
        get
        {
            // Recomputed whenever either edit date changes; a missing date or a non-positive count
            // shows a dash, otherwise 1 gives "1 Business Day" and 3 gives "3 Business Days".
            if (EditStartDate is null || EditEndDate is null)
                return "—";
            int days = BusinessDayCalculator.CountInclusiveBusinessDays(
                EditStartDate.Value, EditEndDate.Value);
            if (days <= 0)
                return "—";
            return $"{days} Business {(days == 1 ? "Day" : "Days")}";
        }
    }

    public ObservableCollection<string> EditLeaveTypeOptions { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LeavesActiveDialogHost))]
    private bool _isEditLeaveRequestOpen;

    [ObservableProperty]
    private LeaveRequestWrapper? _editingRequest;

    [ObservableProperty]
    private string _editLeaveType;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditDurationText))]
    private DateTime? _editStartDate;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditDurationText))]
    private DateTime? _editEndDate;

    [ObservableProperty]
    private string _editReason;

    [RelayCommand]
    private async Task OpenEditLeaveRequestAsync(LeaveRequestWrapper r)
    {
        // Closing any comment dialog and clearing the return flag keeps a stale flag from
        // reopening edit later.
        IsAddCommentOpen = false;
        _returnToEditAfterComment = false;
        EditingRequest = r;
        // Taken from the wrapper's display text; a value outside the options list is saved as
        // Annual by MapLeaveTypeDisplayToCategory.
        EditLeaveType = r.LeaveType;
        // Cleared before the fetch so a previous request's reason does not linger when no detail
        // comes back.
        EditReason = string.Empty;
        var detail = await _leaveService.GetRequestByIdAsync(r.Id);
        if (detail is not null)
        {
            // DateOnly values become midnight DateTime values for the date pickers.
            EditStartDate = detail.StartDate.ToDateTime(TimeOnly.MinValue);
            EditEndDate = detail.EndDate.ToDateTime(TimeOnly.MinValue);
            EditReason = detail.Reason ?? string.Empty;
        }
        else
        {
            // With no detail the dates stay null, so UpdateLeaveRequestAsync will only close the
            // dialog without saving.
            EditStartDate = null;
            EditEndDate = null;
        }

        // The dialog opens only after the fetch has completed.
        IsEditLeaveRequestOpen = true;
    }

    [RelayCommand]
    private void CloseEditLeaveRequest() => IsEditLeaveRequestOpen = false;

    [RelayCommand]
    private async Task UpdateLeaveRequestAsync()
    {
        // A missing request or either missing date closes the dialog without calling the service
        // or showing a message.
        if (EditingRequest == null || EditStartDate is null || EditEndDate is null)
        {
            IsEditLeaveRequestOpen = false;
            return;
        }

        var start = DateOnly.FromDateTime(EditStartDate.Value);
        var end = DateOnly.FromDateTime(EditEndDate.Value);
        // An end before the start is clamped, so start 10th with end 8th becomes a one-day request
        // on the 10th.
        if (end < start)
            end = start;

        var dto = new Application.DTOs.Leaves.UpdateLeaveRequestDto(
            EditingRequest.Id,
            start,
            end,
            MapLeaveTypeDisplayToCategory(EditLeaveType),
            EditReason.Trim(),
            IsHalfDay: false);

        // If the update throws, the lines after it do not run, so the dialog stays open and no
        // success message appears.
        await _leaveService.UpdateRequestAsync(dto);
        _notifications.ShowSuccess("Leave Request", "Leave request updated successfully.");
        IsEditLeaveRequestOpen = false;
        await _refreshCoordinator.RefreshAfterLeaveMutationAsync();
    }

    /// <summary>
    /// Anything other than the three listed display strings, including "Annual Leave", maps to
    /// Annual.
    /// </summary>
    private static Domain.Enums.LeaveCategory MapLeaveTypeDisplayToCategory(string leaveType) => leaveType switch
    {
        "Sick Leave" => Domain.Enums.LeaveCategory.Sick,
        "Maternity Leave" => Domain.Enums.LeaveCategory.Maternity,
        "Personal Leave" => Domain.Enums.LeaveCategory.Personal,
        _ => Domain.Enums.LeaveCategory.Annual
    };

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LeavesActiveDialogHost))]
    private bool _isAddCommentOpen;

    [ObservableProperty]
    private LeaveRequestWrapper? _commentingRequest;

    [ObservableProperty]
    private string _commentText;

    /// <summary>Set when the comment dialog was opened from the edit dialog, so closing it returns to edit.</summary>
    private bool _returnToEditAfterComment;

    [RelayCommand]
    private void OpenAddComment(LeaveRequestWrapper r)
    {
        CommentingRequest = r;
        CommentText = string.Empty;
        // When opened over the edit dialog, edit is hidden rather than reset, so its fields
        // survive and CloseAddComment can reopen it.
        if (IsEditLeaveRequestOpen)
        {
            _returnToEditAfterComment = true;
            IsEditLeaveRequestOpen = false;
        }

        IsAddCommentOpen = true;
    }

    [RelayCommand]
    private void CloseAddComment()
    {
        IsAddCommentOpen = false;
        // The cancel path restores the edit dialog only if this dialog replaced it.
        if (_returnToEditAfterComment)
        {
            _returnToEditAfterComment = false;
            IsEditLeaveRequestOpen = true;
        }
    }

    [RelayCommand]
    private void SaveComment()
    {
        // Clearing the flag here means the edit dialog is not reopened after this command.
        IsAddCommentOpen = false;
        _returnToEditAfterComment = false;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LeavesActiveDialogHost))]
    private bool _isAddLeaveEntryOpen;

    [ObservableProperty]
    private string _newLeaveEmployeeName;

    /// <summary>
    /// Changing the key re-raises the three chip booleans so exactly one chip shows as selected.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNewLeaveAnnual))]
    [NotifyPropertyChangedFor(nameof(IsNewLeaveSick))]
    [NotifyPropertyChangedFor(nameof(IsNewLeavePersonal))]
    private LeaveNewLeaveCategoryKey _newLeaveCategoryKey;

    [ObservableProperty]
    private DateTime? _newLeaveStart;

    [ObservableProperty]
    private DateTime? _newLeaveEnd;

    [ObservableProperty]
    private string _newLeaveNotes;

    /// <summary>Employee source (filled when the add-leave flyout opens).</summary>
    private List<EmployeeSelectDto> _allEmployeesForSelect;

    /// <summary>Suggestions under the employee field.</summary>
    public ObservableCollection<EmployeeSelectDto> EmployeeSearchResults { get; }

    private EmployeeSelectDto? _selectedLeaveEmployee;

    [ObservableProperty]
    private bool _isEmployeeDropdownOpen;

    private void FilterEmployees(string? search)
    {
        // Results are cleared first; blank input closes the dropdown and shows nothing.
        EmployeeSearchResults.Clear();
        if (string.IsNullOrWhiteSpace(search))
        {
            IsEmployeeDropdownOpen = false;
            return;
        }

        var term = search.ToLowerInvariant();
        // Case-insensitive substring match on full name or employee code (a null code matches on
        // name only), keeping at most the first eight in list order.
        var matches = _allEmployeesForSelect
            .Where(e =>
                e.FullName.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                (e.EmployeeCode?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false))
            .Take(8)
            .ToList();

        foreach (var emp in matches)
            EmployeeSearchResults.Add(emp);

        // The dropdown opens only when at least one employee matched.
        IsEmployeeDropdownOpen = matches.Count > 0;
    }

    [RelayCommand]
    private void SelectLeaveEmployee(EmployeeSelectDto emp)
    {
        // The selection is stored before the name is set, so the name-change handler sees an equal
        // FullName and keeps it instead of filtering again.
        _selectedLeaveEmployee = emp;
        NewLeaveEmployeeName = emp.FullName;
        IsEmployeeDropdownOpen = false;
    }

    partial void OnNewLeaveEmployeeNameChanged(string value)
    {
        // Any typed text that differs from the selected name drops the selection, so
        // SaveLeaveEntryAsync warns until a suggestion is picked again.
        if (_selectedLeaveEmployee != null && _selectedLeaveEmployee.FullName == value)
        {
            IsEmployeeDropdownOpen = false;
            return;
        }

        _selectedLeaveEmployee = null;
        FilterEmployees(value);
    }

    private async Task LoadEmployeesForSelectAsync()
    {
        try
        {
            // A null list or any exception leaves an empty source, so typing simply yields no
            // suggestions; the error is written to Trace.
            var list = await _employeeService.GetEmployeesForSelectAsync();
            _allEmployeesForSelect = list ?? new List<EmployeeSelectDto>();
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
            _allEmployeesForSelect = new List<EmployeeSelectDto>();
        }
    }

    // Leave type toggle chips shown in the flyout
    public bool IsNewLeaveAnnual   => NewLeaveCategoryKey == LeaveNewLeaveCategoryKey.Annual;
    public bool IsNewLeaveSick     => NewLeaveCategoryKey == LeaveNewLeaveCategoryKey.Sick;
    public bool IsNewLeavePersonal => NewLeaveCategoryKey == LeaveNewLeaveCategoryKey.Personal;

    public async Task ShowAddLeaveEntryAsync()
    {
        // The flyout opens before loading finishes, so text typed during the load filters an empty
        // list.
        IsAddLeaveEntryOpen = true;
        await LoadEmployeesForSelectAsync();
    }

    [RelayCommand]
    private Task OpenAddLeaveEntryAsync() => ShowAddLeaveEntryAsync();

    [RelayCommand]
    private void CloseAddLeaveEntry()
    {
        // Resets every add-entry field to its default, including Annual as the category; used both
        // for cancel and after a successful save.
        IsAddLeaveEntryOpen = false;
        NewLeaveEmployeeName = string.Empty;
        NewLeaveCategoryKey = LeaveNewLeaveCategoryKey.Annual;
        NewLeaveStart = null;
        NewLeaveEnd = null;
        NewLeaveNotes = string.Empty;
        _selectedLeaveEmployee = null;
        IsEmployeeDropdownOpen = false;
        EmployeeSearchResults.Clear();
    }

    [RelayCommand]
    private void SetNewLeaveType(string? type)
    {
        // Null or unknown chip values fall back to Annual.
        NewLeaveCategoryKey = type switch
        {
            "Sick"     => LeaveNewLeaveCategoryKey.Sick,
            "Personal" => LeaveNewLeaveCategoryKey.Personal,
            _          => LeaveNewLeaveCategoryKey.Annual
        };
    }

    [RelayCommand]
    private async Task SaveLeaveEntryAsync()
    {
        // Checks run in order: a picked employee, then a start date; the end date is optional.
        if (_selectedLeaveEmployee == null)
        {
            _notifications.ShowWarning("Leave Request", "Please select an employee from the suggestions list.");
            return;
        }

        if (NewLeaveStart is null)
        {
            _notifications.ShowWarning("Leave Request", "Please select a start date.");
            return;
        }

        try
        {
            var start = NewLeaveStart!.Value;
            // A missing end uses the start, and an end before the start is clamped, so start 5th
            // with no end gives a one-day request from the 5th to the 5th.
            var end = NewLeaveEnd ?? NewLeaveStart;
            var endVal = end!.Value < start ? start : end.Value;

            var dto = new Application.DTOs.Leaves.CreateLeaveRequestDto(
                EmployeeId: _selectedLeaveEmployee.Id,
                StartDate:  DateOnly.FromDateTime(start),
                EndDate:    DateOnly.FromDateTime(endVal),
                Category:   MapNewLeaveCategoryKey(NewLeaveCategoryKey),
                Reason:     NewLeaveNotes.Trim(),
                IsHalfDay:  false);

            var result = await _leaveService.CreateRequestAsync(dto);

            // A null result counts as failure and leaves the flyout open with its input intact.
            if (result is null)
            {
                _notifications.ShowError("Leave Request", "Failed to create leave request. Please try again.");
                return;
            }

            _notifications.ShowSuccess("Leave Request", "Leave request created successfully.");
            // Closing resets the form before the refresh so the next open starts empty.
            CloseAddLeaveEntry();
            // Uses the wider dashboard, requests and calendar refresh, unlike the edit path.
            await _refreshCoordinator.RefreshDashboardRequestsAndCalendarAsync();
        }
        catch (Exception ex)
        {
            // The catch covers creation, closing and refreshing, logging the exception and
            // reporting a creation failure.
            Trace.TraceError(ex.ToString());
            _notifications.ShowError("Leave Request", "Failed to create leave request. Please try again.");
        }
    }

    /// <summary>
    /// Keys other than Sick and Personal map to Annual.
    /// </summary>
    private static Domain.Enums.LeaveCategory MapNewLeaveCategoryKey(LeaveNewLeaveCategoryKey key) => key switch
    {
        LeaveNewLeaveCategoryKey.Sick     => Domain.Enums.LeaveCategory.Sick,
        LeaveNewLeaveCategoryKey.Personal => Domain.Enums.LeaveCategory.Personal,
        _                                 => Domain.Enums.LeaveCategory.Annual
    };

    /// <summary>
    /// Non-null while any of the three dialogs is open; each open flag raises a change notification
    /// for this property.
    /// </summary>
    public object? LeavesActiveDialogHost =>
        IsEditLeaveRequestOpen || IsAddCommentOpen || IsAddLeaveEntryOpen ? this : null;
}
