/*
 * Holds one weekday's opening hours as bindable text times with AM/PM periods, plus flags for two
 * period-picker popups; each command sets its period and closes its popup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace HRSystem.Client.ViewModels;

public partial class BusinessHourDay : ObservableObject
{
    [ObservableProperty]
    private bool _isOpen;

    /// <summary>
    /// Defaults give 09:00 AM to 05:00 PM; times stay plain text and are not parsed here.
    /// </summary>
    [ObservableProperty]
    private string _startTime = "09:00";

    [ObservableProperty]
    private string _startPeriod = "AM";

    [ObservableProperty]
    private bool _isStartPeriodPopupOpen;

    [ObservableProperty]
    private string _endTime = "05:00";

    [ObservableProperty]
    private string _endPeriod = "PM";

    [ObservableProperty]
    private bool _isEndPeriodPopupOpen;

    public string DayName { get; init; } = string.Empty;

    [RelayCommand]
    private void SetStartPeriod(string period)
    {
        StartPeriod = period;
        IsStartPeriodPopupOpen = false;
    }

    [RelayCommand]
    private void SetEndPeriod(string period)
    {
        EndPeriod = period;
        IsEndPeriodPopupOpen = false;
    }
}
