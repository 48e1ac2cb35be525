/*
 * Checks the audit log endpoints through a signed-in tenant client. Each test creates its own
 * tenant, so the counts depend only on the sign-ins made within that test.
 */
using System.Net;
using System.Net.Http.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// Sign-ins are written to the audit log, which lists them with their user, filters by text,
/// module, date range and user, and names the users who appear in it; a bad page is refused.
/// </summary>
public class AuditLogTests : IClassFixture<ApiFactory>
{
    private const string AdminEmail = "admin@audit.test";
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public AuditLogTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Audit_log_lists_sign_ins_with_their_user()
    {
        var domain = await _api.CreateTenantAsync("Audit", AdminEmail, AdminPassword);
        // This client is discarded: it only adds a second login entry, which the total of 2 below
        // counts.
        await _api.TenantClientAsync(domain, AdminEmail, AdminPassword);
        var client = await _api.TenantClientAsync(domain, AdminEmail, AdminPassword);
        var userId = (await client.GetFromJsonAsync<CurrentSessionDto>("api/auth/session"))!.User.Id;

        var logs = await client.GetFromJsonAsync<PagedResult<AuditLogDto>>("api/audit-logs?page=1&pageSize=20");
        Assert.Equal(2, logs!.TotalCount);
        // Every entry must be a Login on the User entity, attributed to the admin, with the
        // admin's email as the user name.
        Assert.All(logs.Items, l => Assert.Equal(("Login", "User", userId, AdminEmail), (l.Action, l.Entity, l.UserId, l.UserName)));

        var users = await client.GetFromJsonAsync<List<AuditLogUserDto>>("api/audit-logs/users");
        Assert.Equal(new AuditLogUserDto(userId, AdminEmail), Assert.Single(users!));
    }

    [Fact]
    public async Task Filters_narrow_the_log_and_a_bad_page_is_refused()
    {
        var domain = await _api.CreateTenantAsync("AuditFilters", AdminEmail, AdminPassword);
        var client = await _api.TenantClientAsync(domain, AdminEmail, AdminPassword);
        var userId = (await client.GetFromJsonAsync<CurrentSessionDto>("api/auth/session"))!.User.Id;

        async Task<int> CountAsync(string query) =>
            (await client.GetFromJsonAsync<PagedResult<AuditLogDto>>($"api/audit-logs?{query}"))!.TotalCount;

        // All four filters together still match the one sign-in entry, so the upper-case search
        // text is expected to match that entry's text.
        Assert.Equal(1, await CountAsync($"searchText=LOGGED&module=User&dateRange=Today&userId={userId}"));
        Assert.Equal(0, await CountAsync("module=Employee"));
        Assert.Equal(0, await CountAsync("searchText=payroll"));
        // A random user id matches nobody and gives zero entries rather than an error.
        Assert.Equal(0, await CountAsync($"userId={Guid.NewGuid()}"));
        // Pages are numbered from 1, so page 0 must be a 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/audit-logs?page=0")).StatusCode);
    }
}
