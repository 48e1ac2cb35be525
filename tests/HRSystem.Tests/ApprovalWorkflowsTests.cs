/*
 * Integration tests that drive approval workflows through the HTTP API. Each test creates its own
 * tenant on the shared ApiFactory, builds a leave-request template, hires employees and submits
 * one of their leave requests for approval. Each then checks who sees the request in their inbox,
 * who may act on each step, and how approvals, rejections, template updates and deletions change
 * the request and the template. Ok and Refused come from the static import of LeavesTests.
 */
using System.Net;
using System.Net.Http.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.ApprovalWorkflow;
using HRSystem.Application.DTOs.Requests;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;
using static HRSystem.Tests.LeavesTests;

namespace HRSystem.Tests;

/// <summary>
/// Approval workflow templates route an employee's request through their steps: each step goes to
/// the inbox of whoever may act on it (its role, and not the requester unless self-approval is
/// allowed), and the last approval, or any rejection, completes the request.
/// </summary>
public class ApprovalWorkflowsTests : IClassFixture<ApiFactory>
{
    private const string AdminEmail = "admin@approvals.test";
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public ApprovalWorkflowsTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Template_routes_a_request_to_its_approver_whose_action_completes_it()
    {
        // A one-step template whose only step needs the administrator role, so the employee cannot
        // act on it and the admin's action is final.
        var (domain, admin) = await TenantAsync("Route");
        var template = await TemplateAsync(admin, ("HR review", true, false));
        var employee = await TenantPeople.HireAsync(_api, admin, domain, "Salma");
        var leave = await LeaveAsync(employee);

        var submitted = await Ok<ApprovalRequestDto>(await employee.Client.PostAsJsonAsync("api/approval-workflows/requests",
            new SubmitForApprovalDto(template.Id, ApprovalEntityType.LeaveRequest, leave)));
        Assert.Equal((employee.Name, ApprovalStatus.Pending, "HR review"), (submitted.RequesterName, submitted.Status, submitted.CurrentStepName));

        // The pending request sits only in the admin's inbox. The employee lacks the step's role,
        // so their count is 0.
        var inbox = await admin.GetFromJsonAsync<PagedResult<ApprovalRequestDto>>("api/approval-workflows/inbox");
        Assert.Equal(submitted.Id, Assert.Single(inbox!.Items).Id);
        Assert.Equal(0, await employee.Client.GetFromJsonAsync<int>("api/approval-workflows/inbox/count"));

        // Approving the last step completes the request. It gets status Approved, a completion
        // time and one recorded action, whose actor name is the administrator's email and whose
        // comment is the one sent.
        var done = await Ok<ApprovalRequestDto>(await admin.PostAsJsonAsync($"api/approval-workflows/requests/{submitted.Id}/actions",
            new TakeApprovalActionDto(ApprovalStatus.Approved, "Enjoy")));
        Assert.Equal(ApprovalStatus.Approved, done.Status);
        Assert.NotNull(done.CompletedAt);
        Assert.Equal((AdminEmail, "Enjoy"), (Assert.Single(done.Actions).ActorName, done.Actions[0].Comment));
        // A completed request leaves the inbox but can still be looked up by the entity it was
        // raised for.
        Assert.Equal(0, await admin.GetFromJsonAsync<int>("api/approval-workflows/inbox/count"));
        var byEntity = await admin.GetFromJsonAsync<ApprovalRequestDto>($"api/approval-workflows/requests/by-entity/0/{leave}");
        Assert.Equal(ApprovalStatus.Approved, byEntity!.Status);
    }

    [Fact]
    public async Task Steps_refuse_self_approval_and_callers_without_their_role()
    {
        var (domain, admin) = await TenantAsync("Steps");
        // Step one has no role, so any employee except the requester may act on it. Step two is
        // for administrators only.
        var template = await TemplateAsync(admin, ("Colleague check", false, false), ("HR review", true, false));
        var requester = await TenantPeople.HireAsync(_api, admin, domain, "Fadi");
        var colleague = await TenantPeople.HireAsync(_api, admin, domain, "Huda");
        var leave = await LeaveAsync(requester);
        var submit = new SubmitForApprovalDto(template.Id, ApprovalEntityType.LeaveRequest, leave);
        var request = await Ok<ApprovalRequestDto>(await requester.Client.PostAsJsonAsync("api/approval-workflows/requests", submit));
        var actions = $"api/approval-workflows/requests/{request.Id}/actions";
        var approve = new TakeApprovalActionDto(ApprovalStatus.Approved, null);

        // The requester is refused at step one because self-approval is off. The colleague sees
        // the request in their inbox and advances it to index 1, still Pending.
        Assert.Equal("You cannot act on your own approval request at this step",
            (await Refused(await requester.Client.PostAsJsonAsync(actions, approve))).Message);
        Assert.Equal(1, await colleague.Client.GetFromJsonAsync<int>("api/approval-workflows/inbox/count"));
        var advanced = await Ok<ApprovalRequestDto>(await colleague.Client.PostAsJsonAsync(actions, approve));
        Assert.Equal((ApprovalStatus.Pending, 1, "HR review"), (advanced.Status, advanced.CurrentStepIndex, advanced.CurrentStepName));

        // At step two the colleague lacks the role, is refused, and no longer has the request in
        // their inbox.
        Assert.Equal("You do not have the required role to approve this step",
            (await Refused(await colleague.Client.PostAsJsonAsync(actions, approve))).Message);
        Assert.Equal(0, await colleague.Client.GetFromJsonAsync<int>("api/approval-workflows/inbox/count"));
        // While the request is pending, a second submission for the same leave is refused, and so
        // is deleting the template.
        Assert.Equal("An active approval request already exists for this entity",
            (await Refused(await requester.Client.PostAsJsonAsync("api/approval-workflows/requests", submit))).Message);
        Assert.Equal("Cannot delete template with pending approval requests",
            (await Refused(await admin.DeleteAsync($"api/approval-workflows/templates/{template.Id}"))).Message);

        // A rejection ends the request, and any later action on it is refused. The plain employee
        // is forbidden from listing templates.
        var rejected = await Ok<ApprovalRequestDto>(await admin.PostAsJsonAsync(actions, new TakeApprovalActionDto(ApprovalStatus.Rejected, "Busy week")));
        Assert.Equal(ApprovalStatus.Rejected, rejected.Status);
        Assert.Equal("Approval request is no longer pending", (await Refused(await admin.PostAsJsonAsync(actions, approve))).Message);
        Assert.Equal(HttpStatusCode.Forbidden, (await requester.Client.GetAsync("api/approval-workflows/templates")).StatusCode);
    }

    [Fact]
    public async Task Templates_are_updated_validated_and_deleted()
    {
        var (_, admin) = await TenantAsync("Templates");
        var template = await TemplateAsync(admin, ("Manager", false, true));
        var url = $"api/approval-workflows/templates/{template.Id}";

        // The update replaces the steps, which come back in the given order. An update with no
        // steps is refused and leaves the template as the first update set it.
        var updated = await Ok<ApprovalWorkflowTemplateDto>(await admin.PutAsJsonAsync(url, new UpdateApprovalWorkflowTemplateDto(
            "Timesheets", null, new List<string> { "Timesheet" }, true, new List<CreateApprovalStepDto> { new(1, "Lead", null, true), new(2, "HR", null, false) })));
        Assert.Equal(new[] { "Lead", "HR" }, updated.Steps.Select(s => s.Name));
        var noSteps = await Refused(await admin.PutAsJsonAsync(url, new UpdateApprovalWorkflowTemplateDto(
            "Timesheets", null, new List<string> { "Timesheet" }, true, new List<CreateApprovalStepDto>())));
        Assert.Equal("At least one approval step is required", noSteps.Message);
        Assert.Equal("Timesheets", Assert.Single((await admin.GetFromJsonAsync<List<ApprovalWorkflowTemplateDto>>("api/approval-workflows/templates"))!).Name);

        Assert.True(await Ok<bool>(await admin.DeleteAsync(url)));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync(url)).StatusCode);
        Assert.Empty((await admin.GetFromJsonAsync<List<ApprovalWorkflowTemplateDto>>("api/approval-workflows/templates"))!);
    }

    private async Task<(string Domain, HttpClient Admin)> TenantAsync(string name)
    {
        // Creates a fresh tenant for the test and returns its domain, with a client signed in as
        // its administrator.
        var domain = await _api.CreateTenantAsync(name, AdminEmail, AdminPassword);
        return (domain, await _api.TenantClientAsync(domain, AdminEmail, AdminPassword));
    }

    /// <summary>A leave-request template whose steps need the administrator's role where asked.</summary>
    private static async Task<ApprovalWorkflowTemplateDto> TemplateAsync(HttpClient admin,
        params (string Name, bool AdministratorOnly, bool AllowSelfApproval)[] steps)
    {
        var roles = await admin.GetFromJsonAsync<List<RoleDto>>("api/roles");
        // The role is looked up by name among the tenant's roles. Steps are numbered 1 to n in the
        // order given. A step marked AdministratorOnly gets that role's id, and any other step
        // gets no role.
        var administratorRole = roles!.Single(r => r.Name == "System Administrator").Id;
        var dto = new CreateApprovalWorkflowTemplateDto("Leave approval", null, new List<string> { "LeaveRequest" },
            steps.Select((s, i) => new CreateApprovalStepDto(i + 1, s.Name, s.AdministratorOnly ? administratorRole : null, s.AllowSelfApproval)).ToList());
        return await Ok<ApprovalWorkflowTemplateDto>(await admin.PostAsJsonAsync("api/approval-workflows/templates", dto));
    }

    private static async Task<Guid> LeaveAsync(TenantPeople.Person employee)
    {
        // The leave starts on the first Monday on or after 1 April of the current year and lasts
        // two days, so both days are weekdays. For example, if 1 April is a Thursday, four days
        // are added and the leave runs from Monday 5 to Tuesday 6.
        var start = new DateOnly(DateTime.UtcNow.Year, 4, 1);
        while (start.DayOfWeek != DayOfWeek.Monday)
            start = start.AddDays(1);
        var leave = await Ok<MobileRequestSubmitResultDto>(await employee.Client.PostAsJsonAsync("api/mobile/requests/leave",
            new CreateMobileLeaveRequestDto(LeaveCategory.Annual, start, start.AddDays(1), "Trip")));
        // The leave request's id is the entity id that the approval request is raised for.
        return leave.Id;
    }
}
