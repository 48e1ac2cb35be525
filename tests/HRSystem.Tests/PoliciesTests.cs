using System.Net;
using System.Net.Http.Json;
using HRSystem.Api.Controllers;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// A policy is created and read back; only active ones are listed as active, and the list filters
/// by status and text. Blank titles, reversed dates and unknown ids are refused.
/// </summary>
public class PoliciesTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// This class uses its own admin address, and each test still gets its own tenant.
    /// </summary>
    private const string AdminEmail = "admin@policies.test";
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public PoliciesTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Policy_is_created_and_listed_by_status()
    {
        var client = await ClientAsync("Policies");
        // One Active policy and one Draft policy, so the active list and the status filter each
        // have something to exclude.
        var created = await client.PostAsJsonAsync("api/policies", Policy("Remote work", PolicyStatus.Active));
        created.EnsureSuccessStatusCode();
        var policy = (await created.Content.ReadFromJsonAsync<PolicyDto>())!;
        (await client.PostAsJsonAsync("api/policies", Policy("Dress code", PolicyStatus.Draft))).EnsureSuccessStatusCode();

        var read = await client.GetFromJsonAsync<PolicyDto>($"api/policies/{policy.Id}");
        Assert.Equal(("Remote work", "Remote work rules.", PolicyStatus.Active), (read!.Title, read.Content, read.Status));

        // Only the Active policy appears here; the Draft one is left out.
        var active = await client.GetFromJsonAsync<List<PolicyListDto>>("api/policies/active");
        Assert.Equal(policy.Id, Assert.Single(active!).Id);

        // The lowercase term "dress" is expected to match "Dress code", and the Draft status
        // narrows the result to that one.
        var drafts = await client.GetFromJsonAsync<PagedResult<PolicyListDto>>(
            $"api/policies?page=1&pageSize=20&searchTerm=dress&status={(int)PolicyStatus.Draft}");
        Assert.Equal("Dress code", Assert.Single(drafts!.Items).Title);
    }

    [Fact]
    public async Task Blank_title_reversed_dates_and_unknown_ids_are_refused()
    {
        var client = await ClientAsync("PolicyRules");

        // A title of only whitespace counts as blank.
        var blank = await client.PostAsJsonAsync("api/policies", Policy(" ", PolicyStatus.Active));
        Assert.Equal("Policy title is required", await ErrorAsync(blank, HttpStatusCode.BadRequest));

        // Only the dates change from a valid policy, so the refusal is due to the expiry date
        // coming before the effective date.
        var reversed = await client.PostAsJsonAsync("api/policies",
            Policy("Leave", PolicyStatus.Active) with { EffectiveDate = new DateOnly(2031, 6, 1), ExpiryDate = new DateOnly(2031, 5, 1) });
        Assert.Equal("Expiry date must be after effective date", await ErrorAsync(reversed, HttpStatusCode.BadRequest));

        // Deleting an unknown id gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/policies/{Guid.NewGuid()}")).StatusCode);
    }

    private async Task<HttpClient> ClientAsync(string tenant) =>
        await _api.TenantClientAsync(await _api.CreateTenantAsync(tenant, AdminEmail, AdminPassword), AdminEmail, AdminPassword);

    /// <summary>
    /// Content is "{title} rules.", which the read-back check for "Remote work" relies on.
    /// </summary>
    private static CreatePolicyDto Policy(string title, PolicyStatus status) =>
        new(title, $"{title} rules.", $"About {title}", "HR", status, "1.0", null, null, false, null, 0);

    /// <summary>
    /// The status is asserted before the body is read as an error.
    /// </summary>
    private static async Task<string> ErrorAsync(HttpResponseMessage response, HttpStatusCode status)
    {
        Assert.Equal(status, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ErrorResponse>())!.Message;
    }
}
