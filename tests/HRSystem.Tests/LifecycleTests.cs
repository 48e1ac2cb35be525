/*
 * Runs the onboarding and offboarding HTTP APIs end to end against one shared ApiFactory, with
 * each test first getting its own admin client by name. Each test creates a template, starts a run
 * for a freshly hired employee, then completes tasks or checks a refusal. The rules checked are
 * one active run per employee, refusal to delete a template that is in use, and tasks that can
 * only be completed through their own run. Helpers such as AdminAsync, HireAsync, OkAsync and
 * FailsAsync come from ProgramsSeed through the static using.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HRSystem.Application.DTOs.Offboarding;
using HRSystem.Application.DTOs.Onboarding;
using HRSystem.Tests.Support;
using static HRSystem.Tests.Support.ProgramsSeed;
using OnTask = HRSystem.Application.DTOs.Onboarding.CreateTaskDefinitionDto;
using OffTask = HRSystem.Application.DTOs.Offboarding.CreateTaskDefinitionDto;

namespace HRSystem.Tests;

/// <summary>
/// A new hire's onboarding checklist is run to completion; a leaving employee's offboarding
/// terminates them. One run per employee, templates in use stay, tasks belong to their run.
/// </summary>
public class LifecycleTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _api;

    public LifecycleTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task New_hire_is_onboarded_through_every_task()
    {
        var client = await AdminAsync(_api, "Onboard");
        var hire = await HireAsync(client, "Nora");
        // The template lists "Sign contract" with order 2 before "Collect laptop" with order 1, so
        // the assertion below also checks that the run sorts its tasks by that number rather than
        // by insertion order.
        var template = await OkAsync<OnboardingTemplateDto>(client.PostAsJsonAsync("api/onboarding/templates",
            new CreateOnboardingTemplateDto("Office starter", null,
                [new OnTask("Sign contract", null, 2, true, null), new OnTask("Collect laptop", null, 1, false, null)])));

        var run = await OkAsync<OnboardingInstanceDto>(client.PostAsJsonAsync("api/onboarding/start",
            new { employeeId = hire, templateId = template.Id }));
        // Collect laptop (1) comes before Sign contract (2), so Tasks[0] and Tasks[1] below
        // complete them in that order.
        Assert.Equal(["Collect laptop", "Sign contract"], run.Tasks.Select(t => t.Title));
        Assert.Equal("Nora Tester", run.EmployeeName);

        var half = await OkAsync<OnboardingInstanceDto>(client.PostAsJsonAsync(
            $"api/onboarding/instances/{run.Id}/tasks/complete", new CompleteOnboardingTaskDto(run.Tasks[0].Id)));
        // With one of two tasks done the run must still be open, which shows completion waits for
        // every task and not just the first.
        Assert.False(half.IsCompleted);
        await OkAsync<OnboardingInstanceDto>(client.PostAsJsonAsync(
            $"api/onboarding/instances/{run.Id}/tasks/complete", new CompleteOnboardingTaskDto(run.Tasks[1].Id)));

        // This reads the run back by employee instead of reusing the second POST's result, so it
        // checks the persisted state.
        var done = await OkAsync<OnboardingInstanceDto>(client.GetAsync($"api/onboarding/by-employee/{hire}"));
        Assert.True(done.IsCompleted && done.Tasks.All(t => t.IsCompleted));
    }

    [Fact]
    public async Task Leaving_employee_is_offboarded_and_terminated()
    {
        var client = await AdminAsync(_api, "Offboard");
        var leaver = await HireAsync(client, "Omar");
        await OkAsync<OffboardingTemplateDto>(client.PostAsJsonAsync("api/offboarding/templates",
            new CreateOffboardingTemplateDto("Exit", null, [new OffTask("Return badge", null, 1, true, null)])));

        var run = await OkAsync<OffboardingInstanceDto>(client.PostAsJsonAsync("api/offboarding/start",
            new StartOffboardingDto(leaver, new DateTime(2026, 3, 31), "Resigned", null)));
        Assert.Equal("Exit", run.TemplateName);
        Assert.Equal("Resigned", run.TerminationReason);

        // The employee is read as raw JSON, so the status is compared as its serialized number and
        // the termination date as its serialized date-only string.
        var employee = await OkAsync<JsonElement>(client.GetAsync($"api/employees/{leaver}"));
        Assert.Equal(5, employee.GetProperty("employmentStatus").GetInt32());
        Assert.Equal("2026-03-31", employee.GetProperty("terminationDate").GetString());

        var done = await OkAsync<OffboardingInstanceDto>(client.PostAsJsonAsync(
            $"api/offboarding/instances/{run.Id}/tasks/complete", new CompleteOffboardingTaskDto(run.Tasks[0].Id)));
        Assert.True(done.IsCompleted);
    }

    [Fact]
    public async Task One_run_per_employee_and_templates_in_use_are_kept()
    {
        var client = await AdminAsync(_api, "Rules");
        var first = await HireAsync(client, "Fay");
        var second = await HireAsync(client, "Sam");
        // No template exists yet in this tenant, so a start without templateId has nothing to fall
        // back to and is refused with 400.
        Assert.Contains("No active onboarding template",
            (await FailsAsync(client.PostAsJsonAsync("api/onboarding/start", new { employeeId = first }), HttpStatusCode.BadRequest)).Message);

        var template = await OkAsync<OnboardingTemplateDto>(client.PostAsJsonAsync("api/onboarding/templates",
            new CreateOnboardingTemplateDto("Default", null, [new OnTask("Meet team", null, 1, true, null)])));
        // No templateId is sent, so the assertion on the next line checks that the service picks
        // the tenant's one active template.
        var run = await OkAsync<OnboardingInstanceDto>(client.PostAsJsonAsync("api/onboarding/start", new { employeeId = first }));
        Assert.Equal(template.Id, run.TemplateId);
        var again = await OkAsync<OnboardingInstanceDto>(client.PostAsJsonAsync("api/onboarding/start", new { employeeId = first }));
        // A second start for the same employee returns the existing run's id instead of creating
        // another run.
        Assert.Equal(run.Id, again.Id);

        var other = await OkAsync<OnboardingInstanceDto>(client.PostAsJsonAsync("api/onboarding/start", new { employeeId = second }));
        // The task belongs to the second employee's run, so addressing it through the first run's
        // URL gives 404.
        await FailsAsync(client.PostAsJsonAsync($"api/onboarding/instances/{run.Id}/tasks/complete",
            new CompleteOnboardingTaskDto(other.Tasks[0].Id)), HttpStatusCode.NotFound);
        // The template now backs two runs, so deleting it is refused with 400.
        await FailsAsync(client.DeleteAsync($"api/onboarding/templates/{template.Id}"), HttpStatusCode.BadRequest);
        await FailsAsync(client.PostAsJsonAsync("api/onboarding/start", new { employeeId = Guid.NewGuid() }), HttpStatusCode.NotFound);

        // Guid.Empty as template id is a validation error, so the text is looked for in Errors
        // rather than in Message.
        Assert.Contains("Template ID cannot be empty", (await FailsAsync(client.PostAsJsonAsync("api/offboarding/start",
            new StartOffboardingDto(second, null, null, Guid.Empty)), HttpStatusCode.BadRequest)).Errors);
    }
}
