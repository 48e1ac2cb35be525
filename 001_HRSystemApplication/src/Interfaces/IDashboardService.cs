/*
 * Declares dashboard reads: an overview and employee trends, the trend window defaulting to 12
 * months.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface IDashboardService
{
    Task<Result<DashboardOverviewDto>> GetOverviewAsync();
    Task<Result<List<EmployeeTrendDto>>> GetEmployeeTrendsAsync(int months = 12);
}
