using System.Net;
using System.Net.Http.Json;
using HRSystem.Application.DTOs;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// A standalone installation starts its 14-day trial without a licence, then locks setup.
/// </summary>
public class StandaloneSetupTests : IClassFixture<StandaloneApiFactory>
{
    private readonly StandaloneApiFactory _api;

    public StandaloneSetupTests(StandaloneApiFactory api) => _api = api;

    [Fact]
    public async Task Trial_starts_without_a_licence_and_locks_setup()
    {
        var client = _api.CreateClient();
        // The run id in the domain and database name lets the factory find and drop this tenant's
        // database when it is disposed.
        var domain = _api.Unique("local") + ".test";
        var trial = new StartStandaloneTrialDto("Local Co", domain, "owner@local.test", "Owner#12345",
            null, $"hrsystem_test_{_api.Unique("local")}");

        var started = await client.PostAsJsonAsync("api/standalone/setup/trial", trial);
        started.EnsureSuccessStatusCode();
        var status = await client.GetFromJsonAsync<StandaloneSetupStatusDto>("api/standalone/setup/status");
        Assert.True(status!.IsInitialized);
        Assert.Equal(domain, status.TenantDomain);

        // Signing in through the tenant header shows the owner account created by the trial can
        // log in.
        var session = await (await _api.TenantClientAsync(domain, "owner@local.test", "Owner#12345"))
            .GetFromJsonAsync<CurrentSessionDto>("api/auth/session");
        Assert.True(session!.Tenant!.IsTrial);

        // Sending the same request a second time must fail with 400, which shows setup is locked
        // after the first success.
        var again = await client.PostAsJsonAsync("api/standalone/setup/trial", trial);
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        Assert.Contains("already been completed", await again.Content.ReadAsStringAsync());
    }
}
