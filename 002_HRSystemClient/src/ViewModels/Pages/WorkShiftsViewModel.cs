using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs.WorkShift;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>The work shifts page: the company's shifts, with delete.</summary>
public partial class WorkShiftsViewModel : ObservableObject, IRefreshable
{
    private readonly IWorkShiftService _workShiftService;
    private readonly INotificationService _notifications;

    public WorkShiftsViewModel(IWorkShiftService workShiftService, INotificationService notifications)
    {
        _workShiftService = workShiftService;
        _notifications = notifications;
        _ = RefreshAsync();
    }

    public ObservableCollection<WorkShiftItem> Shifts { get; } = [];

    [ObservableProperty] private bool _isLoading;

    public async Task RefreshAsync()
    {
        IsLoading = true;
        try
        {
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
    private async Task DeleteShiftAsync(WorkShiftItem? shift)
    {
        if (shift is null) return;
        if (await _workShiftService.DeleteAsync(shift.Id))
            Shifts.Remove(shift);
        else
            _notifications.ShowError(shift.Name, Res("Err_RequestFailed"));
    }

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

    private static string Res(string key) => System.Windows.Application.Current?.Resources[key] as string ?? key;
}
