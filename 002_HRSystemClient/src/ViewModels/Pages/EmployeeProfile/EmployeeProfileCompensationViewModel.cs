/*
 * Holds the compensation tab's salary changes. LoadHistoryAsync fetches one employee's history and
 * refills the bound collection by effective date, newest first.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages.EmployeeProfile;

/// <summary>The profile's compensation tab: the employee's salary changes, newest first.</summary>
public partial class EmployeeProfileCompensationViewModel : ObservableObject
{
    private readonly IEmployeeService _employeeService;
    private readonly IEmployeeProfileLogger _logger;

    public EmployeeProfileCompensationViewModel(IEmployeeService employeeService, IEmployeeProfileLogger logger, INotificationService notifications)
    {
        _employeeService = employeeService;
        _logger = logger;
    }

    public ObservableCollection<CompensationChangeDto> History { get; } = [];

    [ObservableProperty] private bool _isLoading;

    public async Task LoadHistoryAsync(Guid employeeId)
    {
        IsLoading = true;
        try
        {
            // A null answer counts as an empty history. Any exception is only logged, leaving the
            // previous list in place, and the loading flag is cleared in every case.
            var history = await _employeeService.GetCompensationHistoryAsync(employeeId) ?? [];
            History.Clear();
            foreach (var change in history.OrderByDescending(c => c.EffectiveDate))
                History.Add(change);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(LoadHistoryAsync));
        }
        finally
        {
            IsLoading = false;
        }
    }
}
