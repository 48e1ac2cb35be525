/*
 * Loads the company overview and the hire and leaver trends, with 6 passed to the trends call,
 * into bindable state. The first load starts from the constructor, and later loads come from the
 * refresh command.
 */
using System.Net.Http;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels;

/// <summary>The dashboard page: the company overview and the monthly hires and leavers.</summary>
public partial class DashboardViewModel : ObservableObject, IRefreshable
{
    private readonly IDashboardService _dashboardService;

    public DashboardViewModel(IDashboardService dashboardService)
    {
        _dashboardService = dashboardService;
        // The constructor does not wait for the load. API, HTTP and tenant errors from it end up
        // in ErrorMessage.
        _ = RefreshAsync();
    }

    [ObservableProperty] private DashboardOverviewDto? _overview;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string _errorMessage = string.Empty;

    public ObservableCollection<EmployeeTrendDto> EmployeeTrends { get; } = [];

    [RelayCommand]
    public async Task RefreshAsync()
    {
        IsLoading = true;
        ErrorMessage = string.Empty;
        try
        {
            Overview = await _dashboardService.GetOverviewAsync();
            // A null trend list counts as empty. The collection is cleared only after both calls
            // have succeeded, so a failure leaves the previous trends on screen.
            var trends = await _dashboardService.GetEmployeeTrendsAsync(6) ?? [];
            EmployeeTrends.Clear();
            foreach (var trend in trends)
                EmployeeTrends.Add(trend);
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }
}
