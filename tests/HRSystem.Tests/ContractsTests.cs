/*
 * Tests the contract endpoints over HTTP. Each test creates a tenant through ClientAsync and adds
 * an employee through the employees route. It then posts contracts built by Contract, which fixes
 * the start date, a salary of 5000 and USD, so only the employee, employment type and end date
 * vary. The last test instead creates a Growth-plan tenant and checks that contract, policy and
 * audit-log routes answer 403 with ModuleNotAllowed while an events route still works. ErrorAsync
 * checks the expected status and returns the error message for exact comparison.
 */
using System.Net;
using System.Net.Http.Json;
using HRSystem.Api.Controllers;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Contract;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// A contract is created for an employee, read as their current one, and terminated; a renewal
/// supersedes its predecessor. Missing end dates, blank reasons and unknown employees are refused,
/// and plans without the Enterprise modules are refused contracts, policies and audit logs.
/// </summary>
public class ContractsTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// One admin address is reused for every tenant this class creates; the tenants are told apart
    /// by name and returned domain.
    /// </summary>
    private const string AdminEmail = "admin@contracts.test";
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public ContractsTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Contract_is_created_and_terminated()
    {
        var client = await ClientAsync("Contracts");
        var employeeId = await EmployeeAsync(client, "dana@contracts.test");

        // A full-time contract needs no end date; it is created active, current and with the
        // helper's salary of 5000.
        var created = await client.PostAsJsonAsync("api/contracts", Contract(employeeId, EmploymentType.FullTime, null));
        created.EnsureSuccessStatusCode();
        var contract = (await created.Content.ReadFromJsonAsync<ContractDto>())!;
        Assert.Equal((ContractStatus.Active, true, 5000m), (contract.Status, contract.IsCurrent, contract.Salary));
        // The current-contract lookup by employee must find the contract just created.
        var current = await client.GetFromJsonAsync<ContractDto>($"api/contracts/by-employee/{employeeId}/current");
        Assert.Equal(contract.Id, current!.Id);

        (await client.PostAsJsonAsync($"api/contracts/{contract.Id}/terminate", new { reason = "Restructuring" })).EnsureSuccessStatusCode();

        // Terminating keeps the contract readable, marks it terminated and no longer current, and
        // adds "Terminated: " plus the reason to its notes.
        var terminated = await client.GetFromJsonAsync<ContractDto>($"api/contracts/{contract.Id}");
        Assert.Equal((ContractStatus.Terminated, false), (terminated!.Status, terminated.IsCurrent));
        Assert.Contains("Terminated: Restructuring", terminated.Notes);
        // With its only contract terminated the employee has no current one, reported as 400
        // rather than 404.
        var none = await client.GetAsync($"api/contracts/by-employee/{employeeId}/current");
        Assert.Equal("No current contract found for this employee", await ErrorAsync(none, HttpStatusCode.BadRequest));
    }

    [Fact]
    public async Task Renewal_supersedes_the_previous_contract()
    {
        var client = await ClientAsync("Renewals");
        var employeeId = await EmployeeAsync(client, "omar@contracts.test");
        // A fixed-term contract must carry an end date; this first contract is the one the renewal
        // replaces.
        var first = await (await client.PostAsJsonAsync("api/contracts", Contract(employeeId, EmploymentType.Contract, new DateOnly(2031, 12, 31))))
            .Content.ReadFromJsonAsync<ContractDto>();

        // The renewal reuses the helper's payload with a later start and end and a salary of 5500,
        // posted to the old contract's renew route.
        var renewal = await client.PostAsJsonAsync($"api/contracts/{first!.Id}/renew",
            Contract(employeeId, EmploymentType.Contract, new DateOnly(2032, 12, 31)) with { StartDate = new DateOnly(2032, 1, 1), Salary = 5500 });
        renewal.EnsureSuccessStatusCode();
        var renewed = (await renewal.Content.ReadFromJsonAsync<ContractDto>())!;
        // The new contract links back to the old one through PreviousContractId and becomes the
        // current one.
        Assert.Equal((first.Id, true, 5500m), (renewed.PreviousContractId, renewed.IsCurrent, renewed.Salary));

        var all = await client.GetFromJsonAsync<List<ContractDto>>($"api/contracts/by-employee/{employeeId}");
        // The predecessor stays in the employee's list with status Renewed, and exactly one
        // contract in that list is current.
        Assert.Equal(ContractStatus.Renewed, all!.Single(c => c.Id == first.Id).Status);
        Assert.Equal(renewed.Id, Assert.Single(all, c => c.IsCurrent).Id);
    }

    [Fact]
    public async Task Missing_end_date_blank_reason_and_unknown_employee_are_refused()
    {
        var client = await ClientAsync("ContractRules");
        var employeeId = await EmployeeAsync(client, "lee@contracts.test");

        // Internship is one of the fixed-term types, so a null end date is refused; the full-time
        // contract below is accepted without one.
        var noEnd = await client.PostAsJsonAsync("api/contracts", Contract(employeeId, EmploymentType.Internship, null));
        Assert.Equal("End date is required for contract, internship, or freelancer employment types",
            await ErrorAsync(noEnd, HttpStatusCode.BadRequest));

        // An unknown employee id gives 404, unlike the rule violations in this test, which give
        // 400.
        var unknown = await client.PostAsJsonAsync("api/contracts", Contract(Guid.NewGuid(), EmploymentType.FullTime, null));
        Assert.Equal("Employee not found", await ErrorAsync(unknown, HttpStatusCode.NotFound));

        var contract = await (await client.PostAsJsonAsync("api/contracts", Contract(employeeId, EmploymentType.FullTime, null)))
            .Content.ReadFromJsonAsync<ContractDto>();
        // A whitespace-only reason counts as blank.
        var blank = await client.PostAsJsonAsync($"api/contracts/{contract!.Id}/terminate", new { reason = " " });
        Assert.Equal("Termination reason is required", await ErrorAsync(blank, HttpStatusCode.BadRequest));
    }

    [Fact]
    public async Task Growth_plan_is_refused_contracts_policies_and_audit_logs()
    {
        // The plan is set to Growth explicitly so the module gate applies to this tenant.
        var domain = await _api.CreateTenantAsync("GrowthPlan", AdminEmail, AdminPassword, SubscriptionPlan.Growth);
        var client = await _api.TenantClientAsync(domain, AdminEmail, AdminPassword);

        // A random contract id still gets 403 rather than 404, so the module gate answers before
        // any lookup.
        foreach (var route in new[] { $"api/contracts/{Guid.NewGuid()}", "api/policies/active", "api/audit-logs" })
        {
            var response = await client.GetAsync(route);
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Equal("ModuleNotAllowed", (await response.Content.ReadFromJsonAsync<ErrorResponse>())!.ErrorCode);
        }
        // The events route stays open on this plan, which shows the refusal is per module rather
        // than for the whole tenant.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/Events/upcoming?count=5")).StatusCode);
    }

    private async Task<HttpClient> ClientAsync(string tenant) =>
        await _api.TenantClientAsync(await _api.CreateTenantAsync(tenant, AdminEmail, AdminPassword), AdminEmail, AdminPassword);

    /// <summary>
    /// Creates an active full-time employee and returns its id.
    /// </summary>
    private static async Task<Guid> EmployeeAsync(HttpClient client, string email)
    {
        var response = await client.PostAsJsonAsync("api/employees", new
        {
            FirstName = "Test", LastName = "Person", Email = email, HireDate = new DateOnly(2024, 1, 1),
            EmploymentStatus = EmploymentStatus.Active, EmploymentType = EmploymentType.FullTime
        });
        // The response body becomes the assertion message, so a failed create shows the server's
        // reason.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return (await response.Content.ReadFromJsonAsync<EmployeeDto>())!.Id;
    }

    private static CreateContractDto Contract(Guid employeeId, EmploymentType type, DateOnly? end) =>
        new(employeeId, new DateOnly(2031, 1, 1), end, type, 5000, "USD", null, null, null);

    private static async Task<string> ErrorAsync(HttpResponseMessage response, HttpStatusCode status)
    {
        Assert.Equal(status, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ErrorResponse>())!.Message;
    }
}
