/*
 * Tests assets, benefits, training and disciplinary cases over HTTP, reading responses straight
 * into domain entities. The helpers come from ProgramsSeed through the static using. As used here,
 * AdminAsync yields a signed-in admin client for a new tenant and HireAsync an employee id.
 * OkAsync gives the parsed body of a successful response, and FailsAsync gives the error of a
 * response expected to fail with the given status. Each test works on its own tenant, and the last
 * one uses the Growth plan to check the module gate.
 */
using System.Net;
using System.Net.Http.Json;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;
using static HRSystem.Tests.Support.ProgramsSeed;

namespace HRSystem.Tests;

/// <summary>
/// Assets handed out and returned, benefit and training enrolments, disciplinary cases opened and
/// closed; and the rules and plan gate those rest on.
/// </summary>
public class EmployeeProgramsTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _api;

    public EmployeeProgramsTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Asset_is_assigned_and_returned()
    {
        var client = await AdminAsync(_api, "Assets");
        var holder = await HireAsync(client, "Ali");
        // The payload is an anonymous object with camel-case names; status is sent as a string, so
        // the asset's Status compares against text.
        var laptop = await OkAsync<Asset>(client.PostAsJsonAsync("api/assets",
            new { name = "Laptop", serialNumber = "SN-1", purchaseCost = 1200m, status = "Available" }));

        // Assigning marks the asset Assigned, and a second assignment of the same asset is refused
        // while this one is open.
        var assignment = await OkAsync<AssetAssignment>(client.PostAsJsonAsync($"api/assets/{laptop.Id}/assign", new { employeeId = holder }));
        Assert.Equal("Assigned", (await OkAsync<Asset>(client.GetAsync($"api/assets/{laptop.Id}"))).Status);
        Assert.Contains("already assigned", (await FailsAsync(client.PostAsJsonAsync($"api/assets/{laptop.Id}/assign",
            new { employeeId = holder }), HttpStatusCode.BadRequest)).Message);
        // An asset with an open assignment can't be deleted.
        await FailsAsync(client.DeleteAsync($"api/assets/{laptop.Id}"), HttpStatusCode.BadRequest);

        // Returning sets the return date and frees the asset, which can then go to a second
        // employee.
        var returned = await OkAsync<AssetAssignment>(client.PostAsync($"api/assets/assignments/{assignment.Id}/return", null));
        Assert.NotNull(returned.ReturnedDate);
        Assert.Equal("Available", (await OkAsync<Asset>(client.GetAsync($"api/assets/{laptop.Id}"))).Status);
        await OkAsync<AssetAssignment>(client.PostAsJsonAsync($"api/assets/{laptop.Id}/assign", new { employeeId = await HireAsync(client, "Bea") }));
        // The first assignment was already returned, so returning it again fails and leaves the
        // asset's current holder alone: its status stays Assigned.
        await FailsAsync(client.PostAsync($"api/assets/assignments/{assignment.Id}/return", null), HttpStatusCode.BadRequest);
        Assert.Equal("Assigned", (await OkAsync<Asset>(client.GetAsync($"api/assets/{laptop.Id}"))).Status);
        // A negative purchase cost is refused.
        await FailsAsync(client.PostAsJsonAsync("api/assets", new { name = "Phone", purchaseCost = -1m, status = "Available" }),
            HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task Employee_is_enrolled_in_a_benefit_plan_and_a_training_course()
    {
        var client = await AdminAsync(_api, "Enrol");
        var employee = await HireAsync(client, "Lea");
        // Plan and course are both created active, the state the rules test shows enrolment needs.
        var plan = await OkAsync<BenefitPlan>(client.PostAsJsonAsync("api/benefits/plans",
            new { name = "Health", provider = "Care Co", employeeContribution = 20m, employerContribution = 80m, isActive = true }));
        var course = await OkAsync<TrainingCourse>(client.PostAsJsonAsync("api/training/courses",
            new { title = "Safety", durationHours = 4, isActive = true }));

        var benefit = await OkAsync<EmployeeBenefitEnrollment>(client.PostAsJsonAsync("api/benefits/enrollments",
            new { employeeId = employee, planId = plan.Id }));
        // The employee's enrolment list holds exactly this one enrolment.
        Assert.Equal(benefit.Id, Assert.Single(await OkAsync<List<EmployeeBenefitEnrollment>>(
            client.GetAsync($"api/benefits/enrollments/by-employee/{employee}"))).Id);
        var training = await OkAsync<TrainingEnrollment>(client.PostAsJsonAsync("api/training/enrollments",
            new { employeeId = employee, courseId = course.Id }));
        // Completing a training enrolment sets status Completed and a completion date.
        var completed = await OkAsync<TrainingEnrollment>(client.PostAsync($"api/training/enrollments/{training.Id}/complete", null));
        Assert.Equal("Completed", completed.Status);
        Assert.NotNull(completed.CompletionDate);
    }

    [Fact]
    public async Task Enrolments_are_refused_where_plan_course_or_employee_rules_say_so()
    {
        var client = await AdminAsync(_api, "EnrolRules");
        var employee = await HireAsync(client, "Ian");
        // An inactive plan can be created but not enrolled in.
        var closed = await OkAsync<BenefitPlan>(client.PostAsJsonAsync("api/benefits/plans", new { name = "Old", isActive = false }));
        Assert.Equal("Plan is not active", (await FailsAsync(client.PostAsJsonAsync("api/benefits/enrollments",
            new { employeeId = employee, planId = closed.Id }), HttpStatusCode.BadRequest)).Message);
        var open = await OkAsync<BenefitPlan>(client.PostAsJsonAsync("api/benefits/plans", new { name = "Dental", isActive = true }));
        await OkAsync<EmployeeBenefitEnrollment>(client.PostAsJsonAsync("api/benefits/enrollments", new { employeeId = employee, planId = open.Id }));
        // Enrolling the same employee in the same plan twice is refused, and a plan with an
        // enrolment can't be deleted.
        await FailsAsync(client.PostAsJsonAsync("api/benefits/enrollments", new { employeeId = employee, planId = open.Id }),
            HttpStatusCode.BadRequest);
        await FailsAsync(client.DeleteAsync($"api/benefits/plans/{open.Id}"), HttpStatusCode.BadRequest);

        // Course titles must be unique within the tenant, so the second create with the same title
        // fails.
        var course = await OkAsync<TrainingCourse>(client.PostAsJsonAsync("api/training/courses", new { title = "First aid" }));
        await FailsAsync(client.PostAsJsonAsync("api/training/courses", new { title = "First aid" }), HttpStatusCode.BadRequest);
        // An unknown employee gives 404 rather than 400.
        await FailsAsync(client.PostAsJsonAsync("api/training/enrollments",
            new { employeeId = Guid.NewGuid(), courseId = course.Id }), HttpStatusCode.NotFound);
        var enrolment = await OkAsync<TrainingEnrollment>(client.PostAsJsonAsync("api/training/enrollments",
            new { employeeId = employee, courseId = course.Id }));
        // A second enrolment of the same employee in the same course is refused.
        await FailsAsync(client.PostAsJsonAsync("api/training/enrollments", new { employeeId = employee, courseId = course.Id }),
            HttpStatusCode.BadRequest);
        // A completed enrolment can't be completed again, and a course with enrolments can't be
        // deleted.
        await OkAsync<TrainingEnrollment>(client.PostAsync($"api/training/enrollments/{enrolment.Id}/complete", null));
        await FailsAsync(client.PostAsync($"api/training/enrollments/{enrolment.Id}/complete", null), HttpStatusCode.BadRequest);
        await FailsAsync(client.DeleteAsync($"api/training/courses/{course.Id}"), HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task Disciplinary_case_is_opened_and_closed()
    {
        var client = await AdminAsync(_api, "Cases");
        var employee = await HireAsync(client, "Dan");
        // Dates go as yyyy-MM-dd text, and severity and status go as strings.
        var opened = await OkAsync<DisciplinaryCase>(client.PostAsJsonAsync("api/disciplinary", new
        {
            employeeId = employee, title = "Late arrivals", severity = "Minor", status = "Open", incidentDate = "2026-02-10"
        }));

        // The update body repeats title, severity and incident date alongside the new status and
        // resolution.
        var closed = await OkAsync<DisciplinaryCase>(client.PutAsJsonAsync($"api/disciplinary/{opened.Id}", new
        {
            title = opened.Title, severity = opened.Severity, incidentDate = "2026-02-10",
            status = "Closed", resolution = "Written warning", resolvedAt = DateTime.UtcNow
        }));
        Assert.Equal("Closed", closed.Status);
        var listed = Assert.Single(await OkAsync<List<DisciplinaryCase>>(client.GetAsync($"api/disciplinary/by-employee/{employee}")));
        Assert.Equal(("Closed", "Written warning", employee), (listed.Status, listed.Resolution, listed.EmployeeId));
        // The existing case's own body sent to a random id gives 404, so the route id decides, not
        // the body's.
        await FailsAsync(client.PutAsJsonAsync($"api/disciplinary/{Guid.NewGuid()}", opened), HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task A_plan_without_the_modules_is_refused_them()
    {
        // On the Growth plan all six routes, including one with a random employee id, answer 403
        // with ModuleNotAllowed.
        var client = await AdminAsync(_api, "Growth", SubscriptionPlan.Growth);
        foreach (var route in new[] { "api/onboarding/templates", "api/offboarding/templates", "api/assets",
                     "api/benefits/plans", "api/training/courses", $"api/disciplinary/by-employee/{Guid.NewGuid()}" })
            Assert.Equal("ModuleNotAllowed", (await FailsAsync(client.GetAsync(route), HttpStatusCode.Forbidden)).ErrorCode);
    }
}
