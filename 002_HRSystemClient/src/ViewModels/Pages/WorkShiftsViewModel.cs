/*
 * Keeps the shift list and a single create/edit form for work shifts. The list loads on
 * construction and reloads after every successful save. Opening the form either resets it to
 * defaults or copies a freshly fetched shift into it. Working days travel as a bit mask that the
 * Days options encode and decode by their DayOfWeek number. Saving picks update or create by
 * whether the form holds an id.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs.WorkShift;
using HRSystem.Client.Services;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>The work shifts page: the company's shifts, with create, edit and delete.</summary>
public partial class WorkShiftsViewModel : ObservableObject, IRefreshable
{
    private readonly IWorkShiftService _workShiftService;
    private readonly INotificationService _notifications;

    public WorkShiftsViewModel(IWorkShiftService workShiftService, INotificationService notifications)
    {
        _workShiftService = workShiftService;
        _notifications = notifications;
        // The constructor does not wait, and Shifts fills in when the fetch completes.
        _ = RefreshAsync();
    }

    public ObservableCollection<WorkShiftItem> Shifts { get; } = [];

    [ObservableProperty] private bool _isLoading;

    // The create/edit form; a null id means a new shift.
    private Guid? _editingId;
    [ObservableProperty] private bool _isEditorOpen;
    [ObservableProperty] private string _shiftName = string.Empty;
    [ObservableProperty] private string _shiftDescription = string.Empty;
    [ObservableProperty] private string _startTime = "09:00";
    [ObservableProperty] private string _endTime = "17:00";
    [ObservableProperty] private int _breakMinutes = 60;
    [ObservableProperty] private int _gracePeriodMinutes;
    [ObservableProperty] private decimal? _overtimeThresholdHours;
    [ObservableProperty] private ShiftRotationPattern? _rotationPattern;
    [ObservableProperty] private bool _isShiftActive = true;
    [ObservableProperty] private string _editorError = string.Empty;

    /// <summary>
    /// Holds every value of the enum, in declaration order.
    /// </summary>
    public IReadOnlyList<ShiftRotationPattern> RotationPatterns { get; } = Enum.GetValues<ShiftRotationPattern>();

    /// <summary>Sunday to Saturday; each selected day sets bit 1 &lt;&lt; day of the working-days mask.</summary>
    public IReadOnlyList<WorkShiftDayOption> Days { get; } =
        Enum.GetValues<DayOfWeek>().Select(d => new WorkShiftDayOption { Day = d }).ToList();

    public async Task RefreshAsync()
    {
        IsLoading = true;
        try
        {
            // A null reply counts as an empty list, and an ApiException leaves the previous rows
            // in place.
            var shifts = await _workShiftService.GetAllAsync() ?? [];
            Shifts.Clear();
            foreach (var s in shifts)
                Shifts.Add(ToItem(s));
        }
        catch (ApiException)
        {
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void NewShift()
    {
        _editingId = null;
        ShiftName = ShiftDescription = EditorError = string.Empty;
        StartTime = "09:00";
        EndTime = "17:00";
        BreakMinutes = 60;
        GracePeriodMinutes = 0;
        OvertimeThresholdHours = null;
        RotationPattern = ShiftRotationPattern.Fixed;
        IsShiftActive = true;
        // Defaults to Sunday through Thursday, which saves as a mask of 1+2+4+8+16 = 31.
        foreach (var day in Days)
            day.IsSelected = day.Day is not (DayOfWeek.Friday or DayOfWeek.Saturday);
        IsEditorOpen = true;
    }

    [RelayCommand]
    private async Task EditShiftAsync(WorkShiftItem? shift)
    {
        if (shift is null) return;
        WorkShiftDto? s;
        try
        {
            // Fetches the full shift by id instead of reading the list row. A failed or empty
            // fetch returns without opening the form.
            s = await _workShiftService.GetByIdAsync(shift.Id);
        }
        catch (ApiException)
        {
            return;
        }
        if (s is null) return;
        _editingId = s.Id;
        ShiftName = s.Name;
        ShiftDescription = s.Description ?? string.Empty;
        // Formats as two-digit hours and minutes, so 8:30 becomes "08:30", which TimeSpan.TryParse
        // reads back on save.
        StartTime = s.StartTime.ToString(@"hh\:mm");
        EndTime = s.EndTime.ToString(@"hh\:mm");
        // Keeps whole minutes only, so a 45.5-minute break shows as 45.
        BreakMinutes = (int)s.BreakDuration.TotalMinutes;
        GracePeriodMinutes = s.GracePeriodMinutes;
        OvertimeThresholdHours = s.OvertimeThresholdHours;
        RotationPattern = s.RotationPattern;
        IsShiftActive = s.IsActive;
        // Sunday is bit 0 and Saturday bit 6, so a mask of 62 selects Monday to Friday.
        foreach (var day in Days)
            day.IsSelected = (s.WorkingDaysMask & (1 << (int)day.Day)) != 0;
        EditorError = string.Empty;
        IsEditorOpen = true;
    }

    [RelayCommand]
    private void CloseEditor() => IsEditorOpen = false;

    [RelayCommand]
    private async Task SaveShiftAsync()
    {
        // The name must have visible text and both times must parse as TimeSpan, such as "9:00" or
        // "17:30". Otherwise the form stays open with an error.
        if (string.IsNullOrWhiteSpace(ShiftName) || !TimeSpan.TryParse(StartTime, out var start) || !TimeSpan.TryParse(EndTime, out var end))
        {
            EditorError = Res("Shift_FormInvalid");
            return;
        }
        var mask = Days.Where(d => d.IsSelected).Sum(d => 1 << (int)d.Day);
        var breakDuration = TimeSpan.FromMinutes(BreakMinutes);
        try
        {
            // An update also sends the active flag, which a create does not pass. Both send
            // trimmed text.
            var saved = _editingId is { } id
                ? await _workShiftService.UpdateAsync(new UpdateWorkShiftDto(id, ShiftName.Trim(), ShiftDescription.Trim(), start, end,
                    breakDuration, RotationPattern, IsShiftActive, GracePeriodMinutes, OvertimeThresholdHours, mask))
                : await _workShiftService.CreateAsync(new CreateWorkShiftDto(ShiftName.Trim(), ShiftDescription.Trim(), start, end,
                    breakDuration, RotationPattern, GracePeriodMinutes, OvertimeThresholdHours, mask));
            // A null reply keeps the form open with a generic error. A thrown exception puts its
            // own message in the form instead.
            if (saved is null)
            {
                EditorError = Res("Err_RequestFailed");
                return;
            }
        }
        catch (Exception ex)
        {
            EditorError = ex.Message;
            return;
        }
        // Only a successful save closes the form and reloads the whole list.
        IsEditorOpen = false;
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task DeleteShiftAsync(WorkShiftItem? shift)
    {
        if (shift is null) return;
        // On success the row is removed locally with no reload. A false reply keeps the row and
        // shows an error titled with the shift's name.
        if (await _workShiftService.DeleteAsync(shift.Id))
            Shifts.Remove(shift);
        else
            _notifications.ShowError(shift.Name, Res("Err_RequestFailed"));
    }

    /// <summary>
    /// Builds display text. A shift from 08:30 to 17:00 with a 45-minute break, 7.5 expected hours
    /// and no overtime threshold gives "08:30 - 17:00", "45 min", "7.5 h" and an empty string. 8
    /// hours shows as "8 h".
    /// </summary>
    private static WorkShiftItem ToItem(WorkShiftDto s) => new(
        s.Id,
        s.Name,
        s.Description ?? string.Empty,
        $"{s.StartTime:hh\\:mm} - {s.EndTime:hh\\:mm}",
        $"{(int)s.BreakDuration.TotalMinutes} min",
        s.RotationPattern?.ToString() ?? string.Empty,
        $"{s.ExpectedWorkHours:0.#} h",
        s.GracePeriodMinutes,
        s.OvertimeThresholdHours is { } h ? $"{h:0.#} h" : string.Empty,
        s.IsActive,
        s.EmployeeCount,
        s.WorkingDaysMask,
        s.RotationPattern);

    /// <summary>
    /// Returns the key itself when no string resource matches.
    /// </summary>
    private static string Res(string key) => System.Windows.Application.Current?.Resources[key] as string ?? key;
}
