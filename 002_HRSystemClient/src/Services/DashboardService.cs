/*
 * Thin wrappers that fetch dashboard data from the API through IApiClient, with no caching or
 * error handling of their own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public class DashboardService : IDashboardService
{
    private IApiClient _apiClient;

    public DashboardService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<DashboardOverviewDto> GetOverviewAsync()
    {
        return await _apiClient.GetAsync<DashboardOverviewDto>("api/dashboard/overview");
    }

    /// <summary>
    /// months goes into the query string unchanged, so the default gives
    /// "api/dashboard/employee-trends?months=12".
    /// </summary>
    public async Task<List<EmployeeTrendDto>> GetEmployeeTrendsAsync(int months = 12)
    {
        return await _apiClient.GetAsync<List<EmployeeTrendDto>>($"api/dashboard/employee-trends?months={months}");
    }
}
