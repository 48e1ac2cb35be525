/*
 * Wraps two user-access calls over the injected API client: a paged, filtered listing of employee
 * access and a role assignment for one employee. The listing turns the filter into a query string
 * through BuildQuery before the GET. The assignment copies the role ids into a request body and
 * sends it with PUT. The client is the only state held.
 */
using System.Net;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

/// <summary>
/// Production implementation of <see cref="IUserManagementService"/> backed by
/// the users API.
///
/// Endpoints exposed (see <c>api/users</c>):
///   GET  api/users/employee-access  → <see cref="PagedResult{EmployeeAccessDto}"/>
///   PUT  api/users/employee/{id}/roles → <see cref="AssignEmployeeRolesResultDto"/>
/// </summary>
public class UserManagementService : IUserManagementService
{
    private readonly IApiClient _apiClient;

    public UserManagementService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<PagedResult<EmployeeAccessDto>> GetEmployeeAccessAsync(EmployeeAccessFilterDto filter)
    {
        var query = BuildQuery(filter);
        return await _apiClient.GetAsync<PagedResult<EmployeeAccessDto>>($"api/users/employee-access?{query}");
    }

    public async Task<AssignEmployeeRolesResultDto> AssignRolesToEmployeeAsync(Guid employeeId, IReadOnlyList<Guid> roleIds)
    {
        var body = new AssignEmployeeRolesDto(roleIds.ToList());
        return await _apiClient.PutAsync<AssignEmployeeRolesResultDto>($"api/users/employee/{employeeId}/roles", body);
    }

    /// <summary>
    /// Page and page size are always sent, and the other filters are added only when set. For page
    /// 2, size 20, search " ann " and HasLogin true, the result is
    /// page=2&amp;pageSize=20&amp;searchTerm=ann&amp;hasLogin=true.
    /// </summary>
    private static string BuildQuery(EmployeeAccessFilterDto filter)
    {
        var parts = new List<string>
        {
            $"page={filter.Page}",
            $"pageSize={filter.PageSize}",
        };

        if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
            parts.Add($"searchTerm={WebUtility.UrlEncode(filter.SearchTerm.Trim())}");

        // An empty Guid counts as no role filter.
        if (filter.RoleId.HasValue && filter.RoleId.Value != Guid.Empty)
            parts.Add($"roleId={filter.RoleId.Value}");

        // bool.ToString yields "True", so it is lowered.
        if (filter.HasLogin.HasValue)
            parts.Add($"hasLogin={filter.HasLogin.Value.ToString().ToLowerInvariant()}");

        return string.Join("&", parts);
    }
}
