/*
 * Drives the HTTP API end to end through the shared ApiFactory fixture. Each test makes its own
 * tenant, signs in as its administrator, and checks one of three areas: the company setup wizard;
 * the general, security and notification settings; or the administrator's own account profile and
 * password. TenantAsync builds the admin address from the tenant name, so tests in this class,
 * which share one fixture, work on separate tenants. ErrorAsync asserts a 400 and returns the
 * error body's message, which the refusal checks compare exactly.
 */
using System.Net;
using System.Net.Http.Json;
using HRSystem.Api.Controllers;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// The first-run company wizard, the settings pages, and the signed-in administrator's own
/// profile and password.
/// </summary>
public class CompanyTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// Every tenant admin in this class is created with this password; the password test changes it
    /// only for its own tenant.
    /// </summary>
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public CompanyTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Company_setup_is_submitted_and_reads_back_as_completed()
    {
        // A freshly created tenant must report setup as not completed before the wizard is
        // submitted.
        var (client, _, _) = await TenantAsync("Setup");
        Assert.False((await client.GetFromJsonAsync<CompanySetupStatusResponse>("api/company/setup/status"))!.IsSetupCompleted);

        // The wizard payload carries one department and four employees, two of them identical and
        // one with an empty department name; the asserts below show all four still become separate
        // employees.
        var setup = await client.PostAsJsonAsync("api/company/setup", new CompanySetupDto("Acme Trading", "Acme Trading LLC", null,
            "Retail", null, "Cairo", null, "Egypt", null, null, "info@acme.test", null, "EGP", "Africa/Cairo", "dd/MM/yyyy", 1,
            [], [new CreateDepartmentDto("Sales", "SAL", null, null, null, 0, null)],
            [new("Ann Lee", "Sales Rep", "Sales", true), new("Bo Kim", "Sales Rep", "Sales", false), new("Cy Dahl", "Clerk", "", false), new("Cy Dahl", "Clerk", "", false)]));
        // The wizard answers with the company profile; marking setup complete is a separate call
        // that follows.
        Assert.Equal("Acme Trading", (await setup.Content.ReadFromJsonAsync<CompanyProfileDto>())!.Name);
        (await client.PostAsync("api/company/setup/complete", null)).EnsureSuccessStatusCode();

        // Status, profile and general settings are read back over different routes to confirm each
        // reflects the wizard's values.
        Assert.True((await client.GetFromJsonAsync<CompanySetupStatusResponse>("api/company/setup/status"))!.IsSetupCompleted);
        var company = (await client.GetFromJsonAsync<CompanyProfileDto>("api/company"))!;
        Assert.Equal(("Acme Trading", "EGP", true), (company.Name, company.Currency, company.IsSetupCompleted));
        Assert.Equal("Africa/Cairo", (await client.GetFromJsonAsync<CompanyProfileDto>("api/settings/general"))!.TimeZone);
        Assert.Contains((await client.GetFromJsonAsync<List<DepartmentDto>>("api/departments"))!, d => d.Name == "Sales");
        // The count is exact, so adding or dropping a default business-hours day would fail here.
        Assert.Equal(7, (await client.GetFromJsonAsync<List<BusinessHoursDto>>("api/company/business-hours"))!.Count);
        var employees = (await client.GetFromJsonAsync<PagedResult<EmployeeListDto>>("api/employees?Page=1&PageSize=20"))!.Items;
        // Codes are sorted before comparing, since page order isn't part of the check; four codes
        // show the duplicated wizard entry was kept, not merged.
        Assert.Equal(["EMP-0001", "EMP-0002", "EMP-0003", "EMP-0004"], employees.Select(e => e.EmployeeCode).Order());
        // The two identical wizard entries must still end up with different e-mail addresses.
        Assert.Equal(4, employees.Select(e => e.Email).Distinct().Count());
    }

    [Fact]
    public async Task Settings_are_saved_read_back_and_bad_values_refused()
    {
        var (client, _, _) = await TenantAsync("Settings");
        // The current general settings are read first so the update can resend the existing name;
        // the other nullable fields are sent as null.
        var general = (await client.GetFromJsonAsync<CompanyProfileDto>("api/settings/general"))!;

        // A fiscal year start month of 7 is in range; the later request with 13 uses the same
        // shape to hit the 1 to 12 check.
        var saved = await client.PutAsJsonAsync("api/settings/general", new UpdateCompanyProfileDto(general.Name, null, null, null, null,
            null, null, null, null, null, null, null, null, null, null, "USD", "UTC", "yyyy-MM-dd", 7, "Arabic", "24", true, "Dashboard", "Dark"));
        var g = (await saved.Content.ReadFromJsonAsync<CompanyProfileDto>())!;
        Assert.Equal(("Arabic", "Dark", 7), (g.Language, g.Theme, g.FiscalYearStartMonth));

        // Max login attempts is the eighth argument (3), read back below; the first argument is
        // the minimum character length, which the later request sets to 0 to trigger the
        // at-least-1 rule.
        var security = await client.PutAsJsonAsync("api/settings/security", new UpdateSecuritySettingsDto(10, 90, true, true, true, false,
            false, 3, 15, true, "", false, true));
        security.EnsureSuccessStatusCode();
        Assert.Equal(3, (await client.GetFromJsonAsync<SecuritySettingsDto>("api/settings/security"))!.MaxLoginAttempts);

        // A new tenant's notification settings start with exactly these four triggers, compared in
        // sorted order.
        Assert.Equal(["Attendance Alert", "Leave Approved", "Leave Submitted", "Payroll Processed"],
            (await client.GetFromJsonAsync<NotificationSettingsDto>("api/settings/notifications"))!.EventTriggers.Select(t => t.EventName).Order());
        // Sending a trigger list replaces the existing ones: after this save only the single
        // EmployeeCreated trigger remains.
        var notifications = await client.PutAsJsonAsync("api/settings/notifications", new UpdateNotificationSettingsDto(true, false, null, null,
            true, "Weekly", "22:00", "07:00", [new NotificationEventTriggerDto(null, "EmployeeCreated", null, true, false, true)]));
        notifications.EnsureSuccessStatusCode();
        var read = (await client.GetFromJsonAsync<NotificationSettingsDto>("api/settings/notifications"))!;
        Assert.Equal(("Weekly", "EmployeeCreated"), (read.ReminderFrequency, Assert.Single(read.EventTriggers).EventName));
        // Sent back with their ids, as a settings page edits them.
        (await client.PutAsJsonAsync("api/settings/notifications", new UpdateNotificationSettingsDto(true, false, null, null,
            true, "Daily", null, null, read.EventTriggers.Select(t => t with { Sms = true }).ToList()))).EnsureSuccessStatusCode();
        // Exactly one trigger remains, so resending with ids updated it in place instead of adding
        // a second, and it now has SMS on.
        Assert.True(Assert.Single((await client.GetFromJsonAsync<NotificationSettingsDto>("api/settings/notifications"))!.EventTriggers).Sms);

        var badMonth = await client.PutAsJsonAsync("api/settings/general", new UpdateCompanyProfileDto(general.Name, null, null, null, null,
            null, null, null, null, null, null, null, null, null, null, "USD", "UTC", "yyyy-MM-dd", 13, "English", "12", false, "Dashboard", "Light"));
        // The validation message is compared exactly, so changing its wording breaks this test.
        Assert.Equal("Fiscal year start month must be between 1 and 12", await ErrorAsync(badMonth));
        var badLength = await client.PutAsJsonAsync("api/settings/security", new UpdateSecuritySettingsDto(0, 90, true, true, true, false,
            false, 3, 15, true, "", false, true));
        Assert.Equal("Minimum character length must be at least 1", await ErrorAsync(badLength));
    }

    [Fact]
    public async Task Administrator_without_employee_record_keeps_an_account_profile_and_changes_the_password()
    {
        // This admin has no employee record, so the profile route answers with account data only.
        var (client, domain, email) = await TenantAsync("Self");

        var profile = (await client.GetFromJsonAsync<MyProfileResponseDto>("api/me/profile"))!;
        Assert.False(profile.IsEmployeeProfile);
        Assert.Null(profile.Employee);
        Assert.Equal(email, profile.Account.Email);
        Assert.Contains("System Administrator", profile.Account.Roles);

        // Only the phone number is set; empty strings and nulls go for the other fields.
        var updated = await client.PutAsJsonAsync("api/me/profile",
            new UpdateMyProfileDto("+15550199", "", "", null, null, null, null, null, null, null, null));
        Assert.Equal("+15550199", (await updated.Content.ReadFromJsonAsync<MyProfileResponseDto>())!.Account.PhoneNumber);

        // A wrong current password is refused with 400 before the real change is made.
        var wrong = await client.PostAsJsonAsync("api/me/change-password", new ChangeMyPasswordDto("not-it", "Changed#54321", "Changed#54321"));
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        (await client.PostAsJsonAsync("api/me/change-password", new ChangeMyPasswordDto(AdminPassword, "Changed#54321", "Changed#54321")))
            .EnsureSuccessStatusCode();
        // Signing in again with the new password confirms the change took effect.
        await _api.TenantClientAsync(domain, email, "Changed#54321");
    }

    private async Task<(HttpClient Client, string Domain, string Email)> TenantAsync(string name)
    {
        var email = $"admin@{name.ToLowerInvariant()}.test";
        var domain = await _api.CreateTenantAsync(name, email, AdminPassword);
        // Returns the domain and address along with the client, because the password test needs
        // them to sign in again.
        return (await _api.TenantClientAsync(domain, email, AdminPassword), domain, email);
    }

    private static async Task<string> ErrorAsync(HttpResponseMessage response)
    {
        // Refusals in this class are always expected as 400; the message is returned for an exact
        // comparison.
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ErrorResponse>())!.Message;
    }
}
