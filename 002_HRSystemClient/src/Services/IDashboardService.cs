/*
 * Fetches the dashboard overview and employee trends, covering 12 months by default.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public interface IDashboardService
{
    Task<DashboardOverviewDto?> GetOverviewAsync();
    Task<List<EmployeeTrendDto>?> GetEmployeeTrendsAsync(int months = 12);
}
