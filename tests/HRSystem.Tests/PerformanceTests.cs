using System.Net;
using System.Net.Http.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// Goals are set and tracked; a review cycle is previewed and started for a department, its reviews
/// filled in, submitted and approved, and the dashboard and reports count them. Progress, score and
/// approval rules refuse what they must.
/// </summary>
public class PerformanceTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// Every test signs in with these credentials, but each one creates its own tenant, so the
    /// shared ApiFactory never mixes data between tests.
    /// </summary>
    private const string AdminEmail = "admin@acme.test";
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public PerformanceTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Goal_is_created_its_progress_updated_and_listed_by_filter()
    {
        // The tenant is named per test so its goals and departments stay isolated.
        var admin = await AdminAsync("Goals");
        var engineering = await DepartmentAsync(admin, "Engineering", "ENG");
        var ana = await HireAsync(admin, "Ana", engineering);

        var goal = await Ok<PerformanceGoalDto>(admin.PostAsJsonAsync("api/performance-goals", new CreatePerformanceGoalDto
        {
            EmployeeId = ana, Title = "Ship the API", Category = GoalCategory.Technical, Priority = GoalPriority.High,
            DueDate = new DateOnly(2026, 12, 31)
        }));
        // A new goal starts at 0% progress with status NotStarted.
        Assert.Equal((0, GoalStatus.NotStarted), (goal.Progress, goal.Status));

        // Progress between 0 and 100 moves the goal to InProgress, and exactly 100 marks it
        // Completed.
        var moved = await Ok<PerformanceGoalDto>(admin.PatchAsJsonAsync($"api/performance-goals/{goal.Id}/progress",
            new UpdateGoalProgressDto { Progress = 40 }));
        Assert.Equal((40, GoalStatus.InProgress), (moved.Progress, moved.Status));
        var done = await Ok<PerformanceGoalDto>(admin.PatchAsJsonAsync($"api/performance-goals/{goal.Id}/progress",
            new UpdateGoalProgressDto { Progress = 100 }));
        Assert.Equal(GoalStatus.Completed, done.Status);

        // Department and status filters combine, so only the completed Engineering goal comes
        // back.
        var listed = await Ok<PagedResult<PerformanceGoalListDto>>(admin.GetAsync(
            $"api/performance-goals?DepartmentId={engineering}&Status={(int)GoalStatus.Completed}&Page=1&PageSize=20"));
        Assert.Equal(goal.Id, Assert.Single(listed.Items).Id);
        // Progress updates alone never set AtRisk, so this filter finds nothing.
        var none = await Ok<PagedResult<PerformanceGoalListDto>>(admin.GetAsync(
            $"api/performance-goals?EmployeeId={ana}&Status={(int)GoalStatus.AtRisk}"));
        Assert.Empty(none.Items);
    }

    [Fact]
    public async Task Goal_progress_and_status_rules_refuse_invalid_changes()
    {
        var admin = await AdminAsync("GoalRules");
        var ben = await HireAsync(admin, "Ben", null);
        var goal = await Ok<PerformanceGoalDto>(admin.PostAsJsonAsync("api/performance-goals", new CreatePerformanceGoalDto
        {
            EmployeeId = ben, Title = "Learn SQL", DueDate = new DateOnly(2026, 6, 30)
        }));

        // Progress is range-checked (0 to 100), so 120 is refused.
        var tooMuch = await Fails(admin.PatchAsJsonAsync($"api/performance-goals/{goal.Id}/progress",
            new UpdateGoalProgressDto { Progress = 120 }), HttpStatusCode.BadRequest);
        Assert.Equal("Progress must be between 0 and 100.", tooMuch.Message);

        // A full update cannot set Completed unless Progress is 100 in the same request.
        var early = await Fails(admin.PutAsJsonAsync($"api/performance-goals/{goal.Id}", new UpdatePerformanceGoalDto
        {
            Title = "Learn SQL", DueDate = goal.DueDate!.Value, Progress = 60, Status = GoalStatus.Completed
        }), HttpStatusCode.BadRequest);
        Assert.Equal("Progress must be 100% before the goal can be marked completed.", early.Message);

        // A goal can be cancelled at any progress, but after that its progress is frozen.
        await Ok<PerformanceGoalDto>(admin.PutAsJsonAsync($"api/performance-goals/{goal.Id}", new UpdatePerformanceGoalDto
        {
            Title = "Learn SQL", DueDate = goal.DueDate!.Value, Progress = 10, Status = GoalStatus.Cancelled
        }));
        var cancelled = await Fails(admin.PatchAsJsonAsync($"api/performance-goals/{goal.Id}/progress",
            new UpdateGoalProgressDto { Progress = 50 }), HttpStatusCode.BadRequest);
        Assert.Equal("Cannot update progress on a cancelled goal.", cancelled.Message);

        // Delete returns true, and the goal then reads as missing.
        Assert.True(await Ok<bool>(admin.DeleteAsync($"api/performance-goals/{goal.Id}")));
        await Fails(admin.GetAsync($"api/performance-goals/{goal.Id}"), HttpStatusCode.NotFound);
        // An unknown employee id gives NotFound rather than BadRequest.
        await Fails(admin.PostAsJsonAsync("api/performance-goals", new CreatePerformanceGoalDto
        {
            EmployeeId = Guid.NewGuid(), Title = "Ghost", DueDate = new DateOnly(2026, 6, 30)
        }), HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Cycle_is_previewed_and_started_for_a_department_and_its_review_approved_into_the_dashboard_and_reports()
    {
        var admin = await AdminAsync("Reviews");
        var engineering = await DepartmentAsync(admin, "Engineering", "ENG");
        var sales = await DepartmentAsync(admin, "Sales", "SAL");
        var cora = await HireAsync(admin, "Cora", engineering);
        await HireAsync(admin, "Dan", engineering);
        await HireAsync(admin, "Eve", sales);
        // The cycle is scoped to Engineering, so Eve in Sales gets no review.
        var request = new CreatePerformanceReviewCycleDto
        {
            Name = "H1 2026", StartDate = new DateOnly(2026, 1, 1), EndDate = new DateOnly(2026, 6, 30), DepartmentId = engineering
        };

        // The preview counts Cora and Dan (2) and names only Engineering, the same scope the real
        // start then uses.
        var preview = await Ok<CyclePreviewDto>(admin.PostAsJsonAsync("api/performance-reviews/cycles/preview", request));
        Assert.Equal(2, preview.AffectedEmployeeCount);
        Assert.Equal(["Engineering"], preview.DepartmentNames);
        var cycle = await Ok<PerformanceReviewCycleDto>(admin.PostAsJsonAsync("api/performance-reviews/cycles", request));
        Assert.Equal(2, cycle.TotalReviews);
        Assert.Contains(await Ok<List<PerformanceReviewCycleSelectDto>>(admin.GetAsync("api/performance-reviews/cycles/select")),
            c => c.Id == cycle.Id);

        var reviews = await Ok<PagedResult<PerformanceReviewListDto>>(admin.GetAsync($"api/performance-reviews?CycleId={cycle.Id}&Page=1&PageSize=20"));
        var review = Assert.Single(reviews.Items, r => r.EmployeeId == cora);
        // Setting a score and feedback moves the review to InProgress.
        var filled = await Ok<PerformanceReviewDto>(admin.PutAsJsonAsync($"api/performance-reviews/{review.Id}",
            new UpdatePerformanceReviewDto { Score = 4.5m, ManagerFeedback = "Strong delivery" }));
        Assert.Equal(PerformanceReviewStatus.InProgress, filled.Status);
        // A status-only update submits the review without touching its score.
        var submitted = await Ok<PerformanceReviewDto>(admin.PutAsJsonAsync($"api/performance-reviews/{review.Id}",
            new UpdatePerformanceReviewDto { Status = PerformanceReviewStatus.PendingApproval }));
        Assert.Equal(PerformanceReviewStatus.PendingApproval, submitted.Status);
        // Approval completes the review and replaces its manager feedback with the one given here.
        var approved = await Ok<PerformanceReviewDto>(admin.PostAsJsonAsync($"api/performance-reviews/{review.Id}/approve",
            new ApprovePerformanceReviewDto { ManagerFeedback = "Well done" }));
        Assert.Equal((PerformanceReviewStatus.Completed, "Well done"), (approved.Status, approved.ManagerFeedback));

        var summary = await Ok<PerformanceReviewSummaryDto>(admin.GetAsync($"api/performance-reviews/summary?cycleId={cycle.Id}"));
        Assert.Equal((2, 1), (summary.TotalEmployees, summary.CompletedReviews));
        var dashboard = await Ok<PerformanceDashboardDto>(admin.GetAsync($"api/performance-reviews/dashboard?CycleId={cycle.Id}"));
        // One of two reviews is completed, giving 50%. The average of 4.5 comes from Cora's score
        // alone, so Dan's unscored review does not pull it down.
        Assert.Equal((2, 50m, 4.5m), (dashboard.TotalAppraisals, dashboard.CompletionPercentage, dashboard.AverageScore));
        Assert.Equal(cora, dashboard.TopPerformer!.EmployeeId);
        Assert.Contains(dashboard.DepartmentHealth, d => d.DepartmentId == engineering && d.CompletedCount == 1);
        // The dashboard also answers when no cycle is given.
        Assert.NotNull(await Ok<PerformanceDashboardDto>(admin.GetAsync("api/performance-reviews/dashboard")));
        // Cora's 4.5 clears the threshold of 4, so she is the only high performer.
        var reports = await Ok<PerformanceReportDto>(admin.GetAsync(
            $"api/performance-reviews/reports?CycleId={cycle.Id}&HighPerformerThreshold=4&HighPerformerPage=1&HighPerformerPageSize=10"));
        Assert.Equal(4.5m, reports.CompanyAverage);
        Assert.Equal(cora, Assert.Single(reports.HighPerformers).EmployeeId);
    }

    [Fact]
    public async Task Review_scores_approval_and_cycle_dates_are_checked()
    {
        var admin = await AdminAsync("ReviewRules");
        var sales = await DepartmentAsync(admin, "Sales", "SAL");
        await HireAsync(admin, "Fay", sales);

        // The dates are checked before any department scope applies, so a reversed range is
        // refused even without one.
        var backwards = await Fails(admin.PostAsJsonAsync("api/performance-reviews/cycles", new CreatePerformanceReviewCycleDto
        {
            Name = "Bad", StartDate = new DateOnly(2026, 6, 30), EndDate = new DateOnly(2026, 1, 1)
        }), HttpStatusCode.BadRequest);
        Assert.Equal("End date must be after start date.", backwards.Message);

        var cycle = await Ok<PerformanceReviewCycleDto>(admin.PostAsJsonAsync("api/performance-reviews/cycles", new CreatePerformanceReviewCycleDto
        {
            Name = "Q3", StartDate = new DateOnly(2026, 7, 1), EndDate = new DateOnly(2026, 9, 30), DepartmentId = sales
        }));
        // Fay is the only Sales hire, so the cycle holds exactly one review.
        var reviewId = Assert.Single((await Ok<PagedResult<PerformanceReviewListDto>>(
            admin.GetAsync($"api/performance-reviews?CycleId={cycle.Id}"))).Items).Id;

        // Approval needs a score first.
        var unscored = await Fails(admin.PostAsJsonAsync($"api/performance-reviews/{reviewId}/approve", new ApprovePerformanceReviewDto()),
            HttpStatusCode.BadRequest);
        Assert.Equal("Score is required before approving a review.", unscored.Message);
        // Scores must fall between 1.0 and 5.0, so 7 is refused.
        var outOfRange = await Fails(admin.PutAsJsonAsync($"api/performance-reviews/{reviewId}",
            new UpdatePerformanceReviewDto { Score = 7 }), HttpStatusCode.BadRequest);
        Assert.Equal("Score must be between 1.0 and 5.0.", outOfRange.Message);

        await Ok<PerformanceReviewDto>(admin.PutAsJsonAsync($"api/performance-reviews/{reviewId}", new UpdatePerformanceReviewDto { Score = 3 }));
        // A scored review can be approved directly, without first being submitted for approval.
        await Ok<PerformanceReviewDto>(admin.PostAsJsonAsync($"api/performance-reviews/{reviewId}/approve", new ApprovePerformanceReviewDto()));
        // Once completed, a review can be neither approved again nor edited.
        var again = await Fails(admin.PostAsJsonAsync($"api/performance-reviews/{reviewId}/approve", new ApprovePerformanceReviewDto()),
            HttpStatusCode.BadRequest);
        Assert.Equal("Review is already completed.", again.Message);
        var locked = await Fails(admin.PutAsJsonAsync($"api/performance-reviews/{reviewId}", new UpdatePerformanceReviewDto { Score = 5 }),
            HttpStatusCode.BadRequest);
        Assert.Equal("Cannot update a completed review.", locked.Message);
        await Fails(admin.GetAsync($"api/performance-reviews/{Guid.NewGuid()}"), HttpStatusCode.NotFound);
    }

    /// <summary>
    /// This creates a fresh tenant and returns a client signed in as its admin.
    /// </summary>
    private async Task<HttpClient> AdminAsync(string tenant) =>
        await _api.TenantClientAsync(await _api.CreateTenantAsync(tenant, AdminEmail, AdminPassword), AdminEmail, AdminPassword);

    /// <summary>
    /// These helpers are internal static so other test classes in the assembly can reuse them.
    /// </summary>
    internal static async Task<Guid> DepartmentAsync(HttpClient admin, string name, string code) =>
        (await Ok<DepartmentDto>(admin.PostAsJsonAsync("api/departments", new CreateDepartmentDto(name, code, null, null, null, 0, null)))).Id;

    internal static async Task<Guid> HireAsync(HttpClient admin, string firstName, Guid? departmentId) =>
        (await Ok<EmployeeDto>(admin.PostAsJsonAsync("api/employees", new
        {
            firstName, lastName = "Tester", email = $"{firstName.ToLowerInvariant()}@staff.test",
            employmentStatus = EmploymentStatus.Active, departmentId
        }))).Id;

    /// <summary>
    /// A failed call shows its status code and body in the assertion message. The body is then read
    /// as T.
    /// </summary>
    internal static async Task<T> Ok<T>(Task<HttpResponseMessage> request)
    {
        var response = await request;
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    /// <summary>
    /// The body is only read as an error after the status matches, so an unexpected status reports
    /// the raw body instead.
    /// </summary>
    internal static async Task<ErrorResponse> Fails(Task<HttpResponseMessage> request, HttpStatusCode status)
    {
        var response = await request;
        Assert.True(response.StatusCode == status, $"{(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return (await response.Content.ReadFromJsonAsync<ErrorResponse>())!;
    }

    /// <summary>
    /// This is the shape of the API's error body; tests assert on Message.
    /// </summary>
    internal record ErrorResponse(string Message, List<string> Errors, string? ErrorCode);
}
