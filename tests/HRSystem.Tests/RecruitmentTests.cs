/*
 * Exercises the recruitment API end to end over HTTP as a tenant admin: job openings,
 * applications, stage moves, interviews, the pipeline and hired lists, sending hires to HR and
 * converting them to employees. Each test creates its own tenant by name, so one test's data never
 * shows in another's counts. The helpers at the end post a job, build a fixed application body,
 * and move a candidate to a stage or expect that move to fail. Ok and Fails come from
 * PerformanceTests through the static import.
 */
using System.Net;
using System.Net.Http.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;
using static HRSystem.Tests.PerformanceTests;

namespace HRSystem.Tests;

/// <summary>
/// A job is posted, candidates apply and one goes through the pipeline, an interview and the hire
/// into an employee; stage rules, interview times, closed and busy openings and the plan's modules
/// refuse what they must.
/// </summary>
public class RecruitmentTests : IClassFixture<ApiFactory>
{
    private const string AdminEmail = "admin@acme.test";
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public RecruitmentTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Posted_job_gets_two_candidates_and_one_is_interviewed_hired_and_made_an_employee()
    {
        var admin = await AdminAsync("Hiring");
        // The department is used for the interviewer and the job, so the job's DepartmentDisplay
        // shows its name.
        var engineering = await DepartmentAsync(admin, "Engineering", "ENG");
        var interviewer = await HireAsync(admin, "Ivan", engineering);
        var job = await PostJobAsync(admin, "Backend Developer", engineering);
        // Labels come back as display text for status, department and employment type.
        Assert.Equal(("Open", "Engineering", "Full-time"), (job.StatusLabel, job.DepartmentDisplay, job.EmploymentTypeLabel));

        var grace = await ApplyAsync(admin, job.Id, "Grace Hopper", "grace@mail.test");
        await ApplyAsync(admin, job.Id, "Alan Turing", "alan@mail.test");
        var candidates = await Ok<PagedResult<RecruitmentCandidateListDto>>(admin.GetAsync("api/recruitment/candidates?Page=1&PageSize=10"));
        Assert.Equal(2, candidates.TotalCount);
        // Both applications were made in this test, so both count as new today.
        Assert.Equal(2, (await Ok<RecruitmentCandidateStatsDto>(admin.GetAsync("api/recruitment/candidates/stats"))).NewToday);

        // Moved with "notify candidate", Grace gets one mail naming the job, the stage and the notes; moved without, none.
        var before = _api.Mail.Messages.Count;
        // Screening is sent with SendEmailNotification true, and the move to Technical below
        // leaves it false, so exactly one mail must follow the snapshot.
        await Ok<RecruitmentCandidateDetailDto>(admin.PostAsJsonAsync($"api/recruitment/applications/{grace.Id}/stage",
            new TransitionRecruitmentStageDto { Stage = "Screening", Notes = "Call on Monday", SendEmailNotification = true }));
        var technical = await MoveAsync(admin, grace.Id, "Technical", "Strong CV", interviewer);
        Assert.Equal("Technical Interview", technical.CurrentStageLabel);
        // Skip(before) looks only at mail sent since the snapshot, so earlier mail from setup or
        // hiring is ignored.
        var mail = Assert.Single(_api.Mail.Messages.Skip(before));
        Assert.All(new[] { "grace@mail.test", "Backend Developer", "Screening", "Call on Monday" }, text => Assert.Contains(text, mail));
        // The chosen interviewers' display names are appended to the stage notes in parentheses.
        Assert.Contains("Strong CV (Interviewers: Ivan Tester)", technical.RecruiterNotes);

        // A day ahead, since a start in the past is refused.
        var interviewId = await Ok<Guid>(admin.PostAsJsonAsync("api/recruitment/interviews", new CreateRecruitmentInterviewDto(
            grace.Id, "Technical round", DateTime.UtcNow.AddDays(1), DateTime.UtcNow.AddDays(1).AddHours(1),
            RecruitmentInterviewType.Online, "https://meet.test/x", null, [interviewer])));
        var scheduled = await Ok<PagedResult<RecruitmentInterviewRowDto>>(admin.GetAsync("api/recruitment/interviews?Status=Scheduled"));
        var row = Assert.Single(scheduled.Items);
        Assert.Equal((interviewId, "Grace Hopper", "Ivan Tester"), (row.Id, row.CandidateName, Assert.Single(row.Interviewers).DisplayName));
        Assert.Equal(1, (await Ok<RecruitmentDashboardDto>(admin.GetAsync("api/recruitment/dashboard"))).ScheduledInterviewsCount);
        // The rating 4 given here shows later in the interview history.
        Assert.True(await Ok<bool>(admin.PostAsJsonAsync($"api/recruitment/interviews/{interviewId}/complete",
            new CompleteRecruitmentInterviewDto("Solid answers", 4))));

        // Written with a space here and as HrInterview elsewhere; the stage endpoint accepts both
        // forms.
        await MoveAsync(admin, grace.Id, "HR Interview");
        await MoveAsync(admin, grace.Id, "Offer");
        var hired = await MoveAsync(admin, grace.Id, "Hired");
        Assert.Equal(("Hired", "Hired"), (hired.CurrentStage, hired.CurrentStageLabel));
        // Only one interview was ever scheduled, so the history holds just the completed one.
        var history = Assert.Single(hired.InterviewHistory);
        Assert.Equal(("Completed", 4m), (history.StatusLabel, history.InterviewerRating));

        var pipeline = await Ok<List<RecruitmentPipelineColumnDto>>(admin.GetAsync("api/recruitment/pipeline"));
        // Columns come in pipeline order by stage key.
        Assert.Equal(["Applied", "Screening", "Technical", "HrInterview", "Offer", "Hired"], pipeline.Select(c => c.StageKey));
        // Column 0 holds the other candidate still at Applied and column 5 the hire.
        Assert.Equal((1, 1), (pipeline[0].Count, pipeline[5].Count));
        var hiredRow = Assert.Single((await Ok<PagedResult<RecruitmentHiredRowDto>>(admin.GetAsync("api/recruitment/hired"))).Items);
        // A new hire starts with onboarding Pending, and the department comes from the job
        // opening.
        Assert.Equal((grace.Id, "Pending", "Engineering"), (hiredRow.ApplicationId, hiredRow.OnboardingStatus, hiredRow.Department));
        var sent = await Ok<RecruitmentCandidateDetailDto>(admin.PostAsync($"api/recruitment/applications/{grace.Id}/send-to-hr", null));
        Assert.Equal(grace.Id, sent.Id);

        // Conversion splits the full name into first and last name and keeps the email.
        var employee = await Ok<EmployeeDto>(admin.PostAsync($"api/recruitment/applications/{grace.Id}/convert", null));
        Assert.Equal(("Grace", "Hopper", "grace@mail.test"), (employee.FirstName, employee.LastName, employee.Email));
        var listed = await Ok<PagedResult<EmployeeListDto>>(admin.GetAsync("api/employees?SearchTerm=Hopper"));
        Assert.Equal(employee.Id, Assert.Single(listed.Items).Id);
        var metrics = await Ok<RecruitmentHiredMetricsDto>(admin.GetAsync("api/recruitment/hired/metrics"));
        // After send-to-hr and conversion: one hire this month, none pending onboarding, and 1 of
        // 1 converted gives 100 percent.
        Assert.Equal((1, 0, 100), (metrics.TotalHiredThisMonth, metrics.PendingOnboarding, metrics.ConvertedToHrPercent));
    }

    [Fact]
    public async Task Forbidden_stage_moves_and_interviews_in_the_past_are_refused()
    {
        var admin = await AdminAsync("StageRules");
        var job = await PostJobAsync(admin, "Analyst", null);
        var candidate = await ApplyAsync(admin, job.Id, "Hedy Lamarr", "hedy@mail.test");

        // A fresh application is at Applied, and hiring needs the Offer stage first.
        Assert.Equal("A candidate must reach the Offer stage before being hired.",
            (await MoveFailsAsync(admin, candidate.Id, "Hired")).Message);
        // Rejected is not a stage the endpoint knows, so the move is refused.
        Assert.Equal("Unknown stage 'Rejected'.", (await MoveFailsAsync(admin, candidate.Id, "Rejected")).Message);
        // Jumping ahead from Applied to HrInterview is allowed; moving back afterwards is not.
        await MoveAsync(admin, candidate.Id, "HrInterview");
        Assert.Equal("A candidate cannot move back from HR Interview to Screening.",
            (await MoveFailsAsync(admin, candidate.Id, "Screening")).Message);

        // Two hours ago is refused; end time, location and interviewers may be left out.
        var past = await Fails(admin.PostAsJsonAsync("api/recruitment/interviews", new CreateRecruitmentInterviewDto(
            candidate.Id, "Late", DateTime.UtcNow.AddHours(-2), null, RecruitmentInterviewType.OnSite, null, null, [])),
            HttpStatusCode.BadRequest);
        Assert.Equal("Interview start time must be in the future", past.Message);

        var interviewId = await Ok<Guid>(admin.PostAsJsonAsync("api/recruitment/interviews", new CreateRecruitmentInterviewDto(
            candidate.Id, "HR round", DateTime.UtcNow.AddDays(2), null, RecruitmentInterviewType.OnSite, "Room 1", null, [])));
        // While an interview is scheduled the candidate can't change stage; cancelling it lifts
        // the block.
        Assert.Equal("Complete or cancel the candidate's scheduled interview first.",
            (await MoveFailsAsync(admin, candidate.Id, "Offer")).Message);
        Assert.True(await Ok<bool>(admin.PostAsync($"api/recruitment/interviews/{interviewId}/cancel", null)));
        // A cancelled interview is no longer scheduled, so completing it fails.
        Assert.Equal("Only a scheduled interview can be completed.", (await Fails(admin.PostAsJsonAsync(
            $"api/recruitment/interviews/{interviewId}/complete", new CompleteRecruitmentInterviewDto(null, 3)), HttpStatusCode.BadRequest)).Message);
        await MoveAsync(admin, candidate.Id, "Offer");
        await MoveAsync(admin, candidate.Id, "Hired");
        // Hired is final: even a move back to Offer is refused.
        Assert.Equal("A hired candidate cannot change stage.", (await MoveFailsAsync(admin, candidate.Id, "Offer")).Message);
    }

    [Fact]
    public async Task Job_openings_are_edited_closed_and_deleted_within_their_rules()
    {
        var admin = await AdminAsync("Openings");
        var job = await PostJobAsync(admin, "Designer", null);
        var spare = await PostJobAsync(admin, "Tester", null);
        await ApplyAsync(admin, job.Id, "Ada Lovelace", "ada@mail.test");

        // The email differs from the first only in letter case and is still a duplicate; the
        // message echoes the address as submitted.
        var duplicate = await Fails(admin.PostAsJsonAsync("api/recruitment/applications", Application(job.Id, "Ada L", "ADA@mail.test")),
            HttpStatusCode.BadRequest);
        Assert.Equal("ADA@mail.test has already applied to this job opening.", duplicate.Message);
        // The opening has one application, so it can't be deleted.
        var busy = await Fails(admin.DeleteAsync($"api/recruitment/job-openings/{job.Id}"), HttpStatusCode.BadRequest);
        Assert.Equal("A job opening with applications cannot be deleted; close it instead.", busy.Message);

        // One update renames the opening, closes it and sets a free-text department, while the
        // applicant count stays 1.
        var closed = await Ok<JobOpeningDto>(admin.PutAsJsonAsync($"api/recruitment/job-openings/{job.Id}",
            new UpdateJobOpeningDto("Senior Designer", null, "Remote", 2, JobOpeningStatus.Closed, null, null, "Design")));
        Assert.Equal(("Senior Designer", "Closed", "Design", 1), (closed.Title, closed.StatusLabel, closed.DepartmentDisplay, closed.Applicants));
        // Only openings still open are listed, so the closed one drops out.
        Assert.Equal(["Tester"], await Ok<List<string>>(admin.GetAsync("api/recruitment/job-openings/open-titles")));
        var late = await Fails(admin.PostAsJsonAsync("api/recruitment/applications", Application(job.Id, "Lin Wu", "lin@mail.test")),
            HttpStatusCode.BadRequest);
        Assert.Equal("This job opening is closed to new applications.", late.Message);
        // Zero vacancies fails validation with the validator's message.
        var noVacancy = await Fails(admin.PutAsJsonAsync($"api/recruitment/job-openings/{spare.Id}",
            new UpdateJobOpeningDto("Tester", null, "Remote", 0, JobOpeningStatus.Open, null, null, null)), HttpStatusCode.BadRequest);
        Assert.Equal("'Vacancies' must be greater than '0'.", noVacancy.Message);

        var page = await Ok<PagedResult<JobOpeningListDto>>(admin.GetAsync("api/recruitment/job-openings?page=1&pageSize=10"));
        // The opening posted later is listed first.
        Assert.Equal(["Tester", "Senior Designer"], page.Items.Select(j => j.Title));
        // The spare opening has no applications, so deleting it succeeds and a later read answers
        // 404.
        Assert.True(await Ok<bool>(admin.DeleteAsync($"api/recruitment/job-openings/{spare.Id}")));
        await Fails(admin.GetAsync($"api/recruitment/job-openings/{spare.Id}"), HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Candidates_pipeline_and_interviews_filter_by_stage_job_and_search()
    {
        var admin = await AdminAsync("Filters");
        var developer = await PostJobAsync(admin, "Developer", null);
        var support = await PostJobAsync(admin, "Support Agent", null);
        var kim = await ApplyAsync(admin, developer.Id, "Kim Novak", "kim@mail.test");
        await ApplyAsync(admin, developer.Id, "Leo Marx", "leo@mail.test");
        var mia = await ApplyAsync(admin, support.Id, "Mia Wong", "mia@mail.test");
        // This leaves one candidate at Technical, one at HrInterview and one still at Applied, so
        // each filter has a distinct answer.
        await MoveAsync(admin, kim.Id, "Technical");
        await MoveAsync(admin, mia.Id, "HrInterview");
        await Ok<Guid>(admin.PostAsJsonAsync("api/recruitment/interviews", new CreateRecruitmentInterviewDto(
            mia.Id, null, DateTime.UtcNow.AddDays(3), null, RecruitmentInterviewType.OnSite, null, null, null)));

        // Names are sorted so the assertions don't depend on list order.
        async Task<List<string>> Names(string query) =>
            (await Ok<PagedResult<RecruitmentCandidateListDto>>(admin.GetAsync($"api/recruitment/candidates?{query}"))).Items
                .Select(c => c.Name).Order().ToList();
        // Interview as a filter covers both the Technical and HR interview stages.
        Assert.Equal(["Kim Novak", "Mia Wong"], await Names("Stage=Interview"));
        // All three applied within the last seven days, so only the job title narrows this list.
        Assert.Equal(["Kim Novak", "Leo Marx"], await Names("JobTitle=Developer&DateRange=Last 7 Days"));
        // Search matches regardless of letter case.
        Assert.Equal(["Leo Marx"], await Names("Search=marx"));
        Assert.Empty(await Names("Stage=Offer"));

        // The pipeline filter takes the stage label with its space.
        var pipeline = await Ok<List<RecruitmentPipelineColumnDto>>(admin.GetAsync("api/recruitment/pipeline?stage=HR Interview"));
        Assert.Equal("Mia Wong", Assert.Single(pipeline.SelectMany(c => c.Cards)).Name);
        // Type and job title filters combine; OnSite comes back labelled On-site.
        var onsite = await Ok<PagedResult<RecruitmentInterviewRowDto>>(admin.GetAsync("api/recruitment/interviews?InterviewType=OnSite&JobTitle=Support Agent"));
        Assert.Equal(("Mia Wong", "On-site"), (Assert.Single(onsite.Items).CandidateName, onsite.Items[0].InterviewTypeLabel));
        var detail = await Ok<RecruitmentCandidateDetailDto>(admin.GetAsync($"api/recruitment/candidates/{mia.Id}"));
        // The interview was created without a title and shows in the history as HR Interview.
        Assert.Equal("HR Interview", Assert.Single(detail.InterviewHistory).Title);
        // The only interview is still scheduled, so a Completed filter finds nothing.
        Assert.Empty((await Ok<PagedResult<RecruitmentInterviewRowDto>>(admin.GetAsync("api/recruitment/interviews?Status=Completed"))).Items);
        // A page size of 500 is rejected with 400.
        await Fails(admin.GetAsync("api/recruitment/candidates?PageSize=500"), HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task Only_hired_candidates_go_to_HR_and_become_employees_once()
    {
        var admin = await AdminAsync("Convert");
        var job = await PostJobAsync(admin, "Support", null);
        var solo = await ApplyAsync(admin, job.Id, "Madonna", "madonna@mail.test");
        var pair = await ApplyAsync(admin, job.Id, "Nina Simone", "nina@mail.test");

        // A candidate still at Applied can't be sent to HR or converted.
        Assert.Equal("Only a hired candidate can be sent to HR.", (await Fails(
            admin.PostAsync($"api/recruitment/applications/{pair.Id}/send-to-hr", null), HttpStatusCode.BadRequest)).Message);
        Assert.Equal("Only a hired candidate can be converted to an employee.", (await Fails(
            admin.PostAsync($"api/recruitment/applications/{pair.Id}/convert", null), HttpStatusCode.BadRequest)).Message);

        // Both go straight from Applied to Offer to Hired.
        foreach (var id in new[] { solo.Id, pair.Id })
        {
            await MoveAsync(admin, id, "Offer");
            await MoveAsync(admin, id, "Hired");
        }
        // A one-word name gives no last name, so conversion is refused though the candidate is
        // hired.
        Assert.Equal("The candidate needs a first and a last name to become an employee.", (await Fails(
            admin.PostAsync($"api/recruitment/applications/{solo.Id}/convert", null), HttpStatusCode.BadRequest)).Message);
        await Ok<RecruitmentCandidateDetailDto>(admin.PostAsync($"api/recruitment/applications/{pair.Id}/send-to-hr", null));
        // Sending to HR and converting each work once and are refused on repeat.
        Assert.Equal("This candidate has already been sent to HR.", (await Fails(
            admin.PostAsync($"api/recruitment/applications/{pair.Id}/send-to-hr", null), HttpStatusCode.BadRequest)).Message);
        await Ok<EmployeeDto>(admin.PostAsync($"api/recruitment/applications/{pair.Id}/convert", null));
        Assert.Equal("This candidate has already been converted to an employee.", (await Fails(
            admin.PostAsync($"api/recruitment/applications/{pair.Id}/convert", null), HttpStatusCode.BadRequest)).Message);

        var metrics = await Ok<RecruitmentHiredMetricsDto>(admin.GetAsync("api/recruitment/hired/metrics"));
        // Two hired this month; the one never sent to HR is pending; one of two converted gives 50
        // percent.
        Assert.Equal((2, 1, 50), (metrics.TotalHiredThisMonth, metrics.PendingOnboarding, metrics.ConvertedToHrPercent));
        var pending = await Ok<PagedResult<RecruitmentHiredRowDto>>(admin.GetAsync("api/recruitment/hired?OnboardingStatus=Pending"));
        // The pending filter returns only the candidate never sent to HR.
        Assert.Equal("Madonna", Assert.Single(pending.Items).Name);
    }

    [Fact]
    public async Task A_plan_without_the_modules_refuses_recruitment_and_performance()
    {
        // The Starter plan lacks both modules, so each area answers 403 with error code
        // ModuleNotAllowed.
        var domain = await _api.CreateTenantAsync("Starter", AdminEmail, AdminPassword, SubscriptionPlan.Starter);
        var admin = await _api.TenantClientAsync(domain, AdminEmail, AdminPassword);

        Assert.Equal("ModuleNotAllowed", (await Fails(admin.GetAsync("api/recruitment/dashboard"), HttpStatusCode.Forbidden)).ErrorCode);
        Assert.Equal("ModuleNotAllowed", (await Fails(admin.GetAsync("api/performance-goals"), HttpStatusCode.Forbidden)).ErrorCode);
    }

    /// <summary>
    /// Each test makes a separate tenant with the same admin credentials and signs in to it.
    /// </summary>
    private async Task<HttpClient> AdminAsync(string tenant) =>
        await _api.TenantClientAsync(await _api.CreateTenantAsync(tenant, AdminEmail, AdminPassword), AdminEmail, AdminPassword);

    /// <summary>
    /// One full-time vacancy with a fixed description and location; departmentId may be null.
    /// </summary>
    private static Task<JobOpeningDto> PostJobAsync(HttpClient admin, string title, Guid? departmentId) =>
        Ok<JobOpeningDto>(admin.PostAsJsonAsync("api/recruitment/job-openings",
            new CreateJobOpeningDto(title, "Build things", "Cairo", EmploymentType.FullTime, 1, departmentId, null, null)));

    /// <summary>
    /// Every application shares the same phone, skills and experience, so only job, name and email
    /// vary between candidates.
    /// </summary>
    private static CreateRecruitmentApplicationDto Application(Guid jobId, string name, string email) =>
        new(jobId, name, email, "+201000000000", null, "Cairo", "Engineer", "Ten years of work", ["C#"],
            [new ExperienceEntryDto("Engineer", "Acme", "Cairo", "2015-2025", ["Built the API"])], 4.5m, null, "LinkedIn",
            "Acme", 1000, 2000, null, null, null);

    private static Task<RecruitmentCandidateDetailDto> ApplyAsync(HttpClient admin, Guid jobId, string name, string email) =>
        Ok<RecruitmentCandidateDetailDto>(admin.PostAsJsonAsync("api/recruitment/applications", Application(jobId, name, email)));

    /// <summary>
    /// Interviewers are optional; with none, an empty list is sent.
    /// </summary>
    private static Task<RecruitmentCandidateDetailDto> MoveAsync(HttpClient admin, Guid id, string stage, string? notes = null,
        params Guid[] interviewers) =>
        Ok<RecruitmentCandidateDetailDto>(admin.PostAsJsonAsync($"api/recruitment/applications/{id}/stage",
            new TransitionRecruitmentStageDto { Stage = stage, Notes = notes, InterviewerEmployeeIds = interviewers.ToList() }));

    /// <summary>
    /// For moves the API must refuse with 400; the error body is returned so its message can be
    /// checked.
    /// </summary>
    private static Task<ErrorResponse> MoveFailsAsync(HttpClient admin, Guid id, string stage) =>
        Fails(admin.PostAsJsonAsync($"api/recruitment/applications/{id}/stage", new TransitionRecruitmentStageDto { Stage = stage }),
            HttpStatusCode.BadRequest);
}
