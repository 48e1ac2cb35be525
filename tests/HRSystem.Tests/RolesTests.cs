using System.Net;
using System.Net.Http.Json;
using HRSystem.Api.Controllers;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// Roles are made, given permissions and assigned to an employee, whose login then holds exactly
/// those permissions; plans without role editing, system roles and roles in use are protected;
/// an administrator deactivates and reactivates a login.
/// </summary>
public class RolesTests : IClassFixture<ApiFactory>
{
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public RolesTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Role_is_created_given_permissions_and_assigned_to_a_user()
    {
        var (client, domain) = await TenantAsync("Roles");
        var role = await CreateRoleAsync(client, "Team Lead");

        var catalog = (await client.GetFromJsonAsync<List<PermissionGroupDto>>("api/permissions"))!;
        var chosen = catalog.SelectMany(g => g.Permissions)
            .Where(p => p.PermissionKey is "Employees.View" or "Departments.View").Select(p => p.Id).ToList();
        var assigned = await client.PostAsJsonAsync($"api/roles/{role.Id}/permissions", new AssignPermissionsDto(chosen));
        Assert.Equal(["Departments.View", "Employees.View"], (await assigned.Content.ReadFromJsonAsync<RoleDto>())!.Permissions.Order());
        Assert.Equal(2, (await client.GetFromJsonAsync<List<string>>($"api/permissions/role/{role.Id}"))!.Count);
        // A tenant made afterwards assigns the ids its own catalog lists.
        var (second, _) = await TenantAsync("Roles2");
        var secondRole = await CreateRoleAsync(second, "Team Lead");
        var secondIds = (await second.GetFromJsonAsync<List<PermissionGroupDto>>("api/permissions"))!.SelectMany(g => g.Permissions)
            .Where(p => p.PermissionKey == "Employees.View").Select(p => p.Id).ToList();
        (await second.PostAsJsonAsync($"api/roles/{secondRole.Id}/permissions", new AssignPermissionsDto(secondIds))).EnsureSuccessStatusCode();
        Assert.Equal(["Employees.View"], await second.GetFromJsonAsync<List<string>>($"api/permissions/role/{secondRole.Id}"));

        var lead = await CreateEmployeeAsync(client, "Lena", "Lead");
        var access = await client.PutAsJsonAsync($"api/users/employee/{lead.Id}/roles", new AssignEmployeeRolesDto([role.Id]));
        var result = (await access.Content.ReadFromJsonAsync<AssignEmployeeRolesResultDto>())!;
        Assert.True(result.LoginCreated);
        Assert.Equal(["Team Lead"], result.Access.Roles);
        var listed = await client.GetFromJsonAsync<PagedResult<EmployeeAccessDto>>($"api/users/employee-access?page=1&pageSize=20&roleId={role.Id}&hasLogin=true");
        Assert.Equal(lead.Id, Assert.Single(listed!.Items).EmployeeId);

        var own = await _api.TenantClientAsync(domain, lead.Email, result.TemporaryPassword!);
        Assert.Equal(HttpStatusCode.OK, (await own.GetAsync("api/employees?Page=1&PageSize=20")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden,
            (await own.PostAsJsonAsync("api/departments", new CreateDepartmentDto("X", "X", null, null, null, 0, null))).StatusCode);
    }

    [Fact]
    public async Task Starter_plan_reads_roles_but_may_not_change_them()
    {
        var (client, _) = await TenantAsync("StarterRoles", SubscriptionPlan.Starter);
        var roles = (await client.GetFromJsonAsync<List<RoleDto>>("api/roles"))!;
        var employeeRole = roles.Single(r => r.Name == "Employee");

        await AssertPlanRefusalAsync(await client.PostAsJsonAsync("api/roles", new CreateRoleDto("Team Lead", "Leads")));
        await AssertPlanRefusalAsync(await client.PutAsJsonAsync($"api/roles/{employeeRole.Id}", new CreateRoleDto("Staff", "Renamed")));
        await AssertPlanRefusalAsync(await client.PostAsJsonAsync($"api/roles/{employeeRole.Id}/permissions", new AssignPermissionsDto([])));
        await AssertPlanRefusalAsync(await client.DeleteAsync($"api/roles/{employeeRole.Id}"));
        Assert.Equal("Employee", (await client.GetFromJsonAsync<RoleDto>($"api/roles/{employeeRole.Id}"))!.Name);
    }

    [Fact]
    public async Task System_roles_and_roles_in_use_are_protected()
    {
        var (client, _) = await TenantAsync("Protect");
        var roles = (await client.GetFromJsonAsync<List<RoleDto>>("api/roles"))!;
        var administrator = roles.Single(r => r.Name == "System Administrator");
        Assert.Equal("System roles cannot be modified",
            await ErrorAsync(await client.PutAsJsonAsync($"api/roles/{administrator.Id}", new CreateRoleDto("Boss", "x"))));
        Assert.Equal("System roles cannot be deleted", await ErrorAsync(await client.DeleteAsync($"api/roles/{administrator.Id}")));

        var role = await CreateRoleAsync(client, "Auditor");
        Assert.Equal("Role 'Auditor' already exists",
            await ErrorAsync(await client.PostAsJsonAsync("api/roles", new CreateRoleDto("Auditor", "again"))));
        var employee = await CreateEmployeeAsync(client, "Ada", "Audit");
        (await client.PutAsJsonAsync($"api/users/employee/{employee.Id}/roles", new AssignEmployeeRolesDto([role.Id]))).EnsureSuccessStatusCode();
        Assert.Equal("Cannot delete role that is assigned to users", await ErrorAsync(await client.DeleteAsync($"api/roles/{role.Id}")));
        Assert.Equal("'Name' must not be empty.", await ErrorAsync(await client.PostAsJsonAsync("api/roles", new CreateRoleDto("", "none"))));
    }

    [Fact]
    public async Task Deactivated_login_cannot_sign_in_until_reactivated()
    {
        var (client, domain) = await TenantAsync("Logins");
        var role = await CreateRoleAsync(client, "Clerk");
        var clerk = await CreateEmployeeAsync(client, "Carl", "Clerk");
        var access = (await (await client.PutAsJsonAsync($"api/users/employee/{clerk.Id}/roles", new AssignEmployeeRolesDto([role.Id])))
            .Content.ReadFromJsonAsync<AssignEmployeeRolesResultDto>())!;
        var userId = access.Access.UserId!.Value;

        var users = (await client.GetFromJsonAsync<PagedResult<UserListDto>>("api/users?page=1&pageSize=20"))!;
        Assert.Contains(users.Items, u => u.Id == userId);
        (await client.PutAsJsonAsync($"api/users/{userId}/active", new UserActiveRequest(false))).EnsureSuccessStatusCode();
        Assert.False((await client.GetFromJsonAsync<UserDetailsDto>($"api/users/{userId}"))!.IsActive);

        var signIn = _api.CreateClient();
        signIn.DefaultRequestHeaders.Add("X-Tenant-Domain", domain);
        Assert.Equal(HttpStatusCode.BadRequest,
            (await signIn.PostAsJsonAsync("api/auth/login", new LoginDto(clerk.Email, access.TemporaryPassword!))).StatusCode);

        (await client.PutAsJsonAsync($"api/users/{userId}/active", new UserActiveRequest(true))).EnsureSuccessStatusCode();
        await _api.TenantClientAsync(domain, clerk.Email, access.TemporaryPassword!);
    }

    private async Task<(HttpClient Client, string Domain)> TenantAsync(string name, SubscriptionPlan plan = SubscriptionPlan.Enterprise)
    {
        var email = $"admin@{name.ToLowerInvariant()}.test";
        var domain = await _api.CreateTenantAsync(name, email, AdminPassword, plan);
        return (await _api.TenantClientAsync(domain, email, AdminPassword), domain);
    }

    private static async Task<RoleDto> CreateRoleAsync(HttpClient client, string name)
    {
        var response = await client.PostAsJsonAsync("api/roles", new CreateRoleDto(name, $"{name} role"));
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<RoleDto>())!;
    }

    private static async Task<EmployeeDto> CreateEmployeeAsync(HttpClient client, string first, string last)
    {
        var response = await client.PostAsJsonAsync("api/employees",
            new { FirstName = first, LastName = last, Email = $"{first}.{last}@staff.test".ToLowerInvariant() });
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<EmployeeDto>())!;
    }

    private static async Task AssertPlanRefusalAsync(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Equal("RoleChangesNotAllowed", (await response.Content.ReadFromJsonAsync<ErrorResponse>())!.ErrorCode);
    }

    private static async Task<string> ErrorAsync(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ErrorResponse>())!.Message;
    }
}
