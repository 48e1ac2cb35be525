/*
 * Helpers shared by the tests: `AdminAsync` creates a tenant with fixed administrator credentials
 * and signs a client in as that administrator. `HireAsync` posts an employee and returns the new
 * id. `OkAsync` and `FailsAsync` await a request, assert its status and deserialise the body.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace HRSystem.Tests.Support;

/// <summary>
/// What the onboarding, programme and backup tests share: an Enterprise tenant's administrator,
/// employees hired through the API as the client does, and the error body.
/// </summary>
public static class ProgramsSeed
{
    public const string AdminEmail = "admin@acme.test";
    public const string AdminPassword = "Admin#12345";

    /// <summary>
    /// The tenant is created first, and the domain it returns is passed straight into the login
    /// with the same credentials.
    /// </summary>
    public static async Task<HttpClient> AdminAsync(ApiFactory api, string tenantName,
        HRSystem.Domain.Enums.SubscriptionPlan plan = HRSystem.Domain.Enums.SubscriptionPlan.Enterprise) =>
        await api.TenantClientAsync(await api.CreateTenantAsync(tenantName, AdminEmail, AdminPassword, plan), AdminEmail, AdminPassword);

    public static async Task<Guid> HireAsync(HttpClient client, string firstName, Guid? departmentId = null)
    {
        var response = await client.PostAsJsonAsync("api/employees", new
        {
            firstName, lastName = "Tester", email = $"{firstName.ToLowerInvariant()}@acme.test",
            hireDate = "2026-01-05", employmentStatus = 0, employmentType = 0, departmentId
        });
        // On failure the response body becomes the assertion message.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        // Reads only the `id` property of the returned JSON.
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetGuid();
    }

    /// <summary>
    /// Takes the request task unawaited, so callers pass a call such as `client.GetAsync(...)`
    /// directly; the failure message shows the numeric status and the body.
    /// </summary>
    public static async Task<T> OkAsync<T>(Task<HttpResponseMessage> request)
    {
        var response = await request;
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    /// <summary>
    /// Asserts the exact status, then reads the body as an `ErrorBody`.
    /// </summary>
    public static async Task<ErrorBody> FailsAsync(Task<HttpResponseMessage> request, System.Net.HttpStatusCode status)
    {
        var response = await request;
        Assert.Equal(status, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ErrorBody>())!;
    }
}

public record ErrorBody(string Message, List<string> Errors, string? ErrorCode);
