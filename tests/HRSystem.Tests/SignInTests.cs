using System.Net;
using System.Net.Http.Json;
using HRSystem.Application.DTOs;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// A super admin creates a tenant; its administrator signs in, keeps a session, and resets a
/// password by e-mailed code. Unknown tenants, wrong passwords and licence keys are refused.
/// </summary>
public class SignInTests : IClassFixture<ApiFactory>
{
    private const string AdminEmail = "admin@acme.test";
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public SignInTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Tenant_admin_signs_in_and_restores_the_session()
    {
        var domain = await _api.CreateTenantAsync("Acme", AdminEmail, AdminPassword);

        var anonymous = _api.CreateClient();
        var validation = await anonymous.GetFromJsonAsync<TenantValidationDto>($"api/tenants/validate/{domain}");
        Assert.True(validation!.Exists && validation.IsActive && !validation.IsExpired);

        var client = await _api.TenantClientAsync(domain, AdminEmail, AdminPassword);
        var session = await client.GetFromJsonAsync<CurrentSessionDto>("api/auth/session");
        Assert.Equal(AdminEmail, session!.User.Email);
        Assert.Contains("System Administrator", session.User.Roles);
        Assert.Contains("Employees.Create", session.User.Permissions);
        Assert.Equal(domain, session.Tenant!.Domain);
    }

    [Fact]
    public async Task Wrong_password_unknown_tenant_and_missing_token_are_refused()
    {
        var domain = await _api.CreateTenantAsync("Refusals", AdminEmail, AdminPassword);
        var client = _api.CreateClient();
        client.DefaultRequestHeaders.Add("X-Tenant-Domain", domain);

        var wrong = await client.PostAsJsonAsync("api/auth/login", new LoginDto(AdminEmail, "not-the-password"));
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        Assert.Equal("Invalid email or password", (await wrong.Content.ReadFromJsonAsync<ErrorBody>())!.Message);

        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/auth/session")).StatusCode);

        var unknown = _api.CreateClient();
        unknown.DefaultRequestHeaders.Add("X-Tenant-Domain", "nobody.test");
        var refused = await unknown.PostAsJsonAsync("api/auth/login", new LoginDto(AdminEmail, AdminPassword));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Equal("TenantNotFound", (await refused.Content.ReadFromJsonAsync<ErrorBody>())!.ErrorCode);
    }

    [Fact]
    public async Task Reset_code_is_mailed_and_resets_the_password()
    {
        var domain = await _api.CreateTenantAsync("Reset", AdminEmail, AdminPassword);
        var client = _api.CreateClient();
        client.DefaultRequestHeaders.Add("X-Tenant-Domain", domain);

        var before = _api.Mail.Messages.Count;
        (await client.PostAsJsonAsync("api/auth/forgot-password", new ForgotPasswordRequestDto(AdminEmail))).EnsureSuccessStatusCode();
        var mail = Assert.Single(_api.Mail.Messages.Skip(before));
        var code = System.Text.RegularExpressions.Regex.Match(mail, @"\b\d{6}\b").Value;

        var reset = await client.PostAsJsonAsync("api/auth/reset-password",
            new ResetPasswordDto(AdminEmail, code, "Changed#54321", "Changed#54321"));
        reset.EnsureSuccessStatusCode();
        await _api.TenantClientAsync(domain, AdminEmail, "Changed#54321");
    }

    [Fact]
    public async Task Any_licence_key_is_refused()
    {
        var response = await _api.CreateClient().PostAsJsonAsync("api/standalone/setup/license/validate",
            new ApplyStandaloneLicenseDto("eyJhbGciOiJFUzI1NiJ9.eyJwbGFuIjoiRW50ZXJwcmlzZSJ9.c2lnbmF0dXJl"));
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    private record ErrorBody(string Message, List<string> Errors, string? ErrorCode);
}
