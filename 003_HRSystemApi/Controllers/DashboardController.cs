/*
 * Serves dashboard figures from IDashboardService; the class-level RequirePermission applies
 * Dashboard View to both actions.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// The dashboard's overview counts and the monthly employee trend.
/// </summary>
[Route("api/dashboard")]
[Authorize]
[RequireModule("Dashboard")]
[RequirePermission("Dashboard", "View")]
public class DashboardController : ApiControllerBase
{
    private readonly IDashboardService _dashboard;

    public DashboardController(IDashboardService dashboard) => _dashboard = dashboard;

    [HttpGet("overview")]
    public async Task<ActionResult<DashboardOverviewDto>> Overview() => FromResult(await _dashboard.GetOverviewAsync());

    [HttpGet("employee-trends")]
    public async Task<ActionResult<List<EmployeeTrendDto>>> EmployeeTrends(int months = 12) =>
        FromResult(await _dashboard.GetEmployeeTrendsAsync(months));
}
