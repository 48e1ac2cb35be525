/*
 * Drives the HR API's leave features end to end over HTTP. Each test creates its own tenant
 * through ApiFactory, signs in an admin client and hires employees with TenantPeople. It then
 * calls the policy, request, review, balance, calendar and report routes and checks the JSON
 * replies. The helpers chain together: TenantAsync gives the admin client, CreateAsync files
 * annual requests, BalanceAsync finds an employee's single balance row by their unique last name,
 * and Ok and Refused assert the status before reading the body. Thursday picks every leave date
 * inside March of the current year. TenantPeople reads the captured invitation mail to learn each
 * new employee's password and sign them in.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.LeavePolicy;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Application.DTOs.Requests;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// Leave policies, requests and their review, balances, calendar, history and reports, and an
/// employee's own requests. With no company business hours the working week is Sunday to
/// Thursday, so a request from Thursday to Sunday holds two working days.
/// </summary>
public class LeavesTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// Every tenant's admin signs in with these credentials, so approvals and history rows report
    /// this email as the reviewer.
    /// </summary>
    private const string AdminEmail = "admin@leaves.test";
    private const string AdminPassword = "Admin#12345";

    /// <summary>
    /// All tests in the class share this one fixture, so each test keeps its data apart by creating
    /// a fresh tenant.
    /// </summary>
    private readonly ApiFactory _api;

    public LeavesTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Leave_policy_gives_annual_balances()
    {
        var (domain, admin) = await TenantAsync("Policy");
        // A fixed annual entitlement of 18 days. The employee hired afterwards then starts with 18
        // entitled, none used and 18 remaining.
        var policy = await Ok<LeavePolicyDto>(await admin.PostAsJsonAsync("api/leave-policies",
            new CreateLeavePolicyDto("Annual leave", null, LeaveCategory.Annual, EntitlementType.Fixed, 18, 5, null, null, 0)));
        Assert.True(policy.IsActive);
        var employee = await TenantPeople.HireAsync(_api, admin, domain, "Maya");

        var row = await BalanceAsync(admin, employee);
        Assert.Equal((18, 0, 18), (row.TotalEntitled, row.Used, row.Remaining));
    }

    [Fact]
    public async Task Request_over_a_weekend_counts_working_days_and_its_approval_lowers_the_balance()
    {
        var (domain, admin) = await TenantAsync("Approve");
        var employee = await TenantPeople.HireAsync(_api, admin, domain, "Omar");

        // Thursday to the Sunday three days later covers Thursday, Friday, Saturday and Sunday.
        // Friday and Saturday are off, so that is two working days.
        var request = await CreateAsync(admin, employee.Id, Thursday(0), Thursday(0).AddDays(3));
        Assert.Equal(2, request.Days);
        Assert.Equal("Pending", request.Status);

        // Approval posts an empty JSON object. The reply names the admin's email as
        // ReviewedByName.
        var approved = await Ok<LeaveRequestDetailDto>(await admin.PostAsJsonAsync($"api/Leaves/requests/{request.Id}/approve", new { }));
        Assert.Equal("Approved", approved.Status);
        Assert.Equal(AdminEmail, approved.ReviewedByName);
        var row = await BalanceAsync(admin, employee);
        // With no policy created, the annual entitlement here is 25. After two approved days that
        // gives 25 entitled, 2 used, 23 remaining and nothing pending.
        Assert.Equal((25, 2, 23, 0), (row.TotalEntitled, row.Used, row.Remaining, row.Unapproved));
    }

    [Fact]
    public async Task Rejected_request_gives_back_its_held_days()
    {
        var (domain, admin) = await TenantAsync("Reject");
        var employee = await TenantPeople.HireAsync(_api, admin, domain, "Lina");
        // Thursday to the following Wednesday gives five working days: Thursday, then Sunday to
        // Wednesday.
        var request = await CreateAsync(admin, employee.Id, Thursday(0), Thursday(0).AddDays(6));
        // Pending days come off Remaining at once and show as Unapproved: 25 − 5 = 20 remaining, 5
        // unapproved.
        Assert.Equal((20, 5), Held(await BalanceAsync(admin, employee)));

        var rejected = await Ok<LeaveRequestDetailDto>(await admin.PostAsJsonAsync($"api/Leaves/requests/{request.Id}/reject", new { }));
        Assert.Equal("Rejected", rejected.Status);
        var row = await BalanceAsync(admin, employee);
        // After rejection all five days come back and nothing counts as used.
        Assert.Equal((25, 0, 0), (row.Remaining, row.Used, row.Unapproved));
        // A rejected request can no longer be approved, and the API answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync($"api/Leaves/requests/{request.Id}/approve", new { })).StatusCode);
    }

    [Fact]
    public async Task Bulk_approval_approves_every_pending_request_it_is_given()
    {
        var (domain, admin) = await TenantAsync("Bulk");
        var first = await TenantPeople.HireAsync(_api, admin, domain, "Sami");
        var second = await TenantPeople.HireAsync(_api, admin, domain, "Rana");
        // Three pending requests. The first employee has two one-day Thursdays, and the second has
        // a two-day Thursday-to-Sunday request.
        var ids = new List<Guid>
        {
            (await CreateAsync(admin, first.Id, Thursday(0), Thursday(0))).Id,
            (await CreateAsync(admin, first.Id, Thursday(2), Thursday(2))).Id,
            (await CreateAsync(admin, second.Id, Thursday(0), Thursday(0).AddDays(3))).Id
        };
        // A fourth request is rejected first, so the bulk call meets one id that is not pending.
        var rejected = await CreateAsync(admin, second.Id, Thursday(3), Thursday(3));
        (await admin.PostAsJsonAsync($"api/Leaves/requests/{rejected.Id}/reject", new { })).EnsureSuccessStatusCode();

        // The body lists the three pending ids, the rejected id and the first id again. The reply
        // of 3 shows the rejected id is skipped and the repeated id is approved only once.
        var count = await Ok<int>(await admin.PostAsJsonAsync("api/Leaves/requests/approve-bulk", ids.Append(rejected.Id).Append(ids[0])));

        Assert.Equal(3, count);
        // Status=1 selects approved requests. Their ids equal the three pending ones, so the
        // rejected request stayed rejected.
        var approved = await admin.GetFromJsonAsync<PagedResult<LeaveRequestListDto>>("api/Leaves/requests?Status=1&Page=1&PageSize=10");
        Assert.Equal(ids.Order(), approved!.Items.Select(r => r.Id).Order());
        // The first employee's two one-day approvals give Used 2.
        Assert.Equal(2, (await BalanceAsync(admin, first)).Used);
    }

    [Fact]
    public async Task Request_beyond_the_balance_or_ending_before_it_starts_is_refused()
    {
        var (domain, admin) = await TenantAsync("Refuse");
        (await admin.PostAsJsonAsync("api/leave-policies",
            new CreateLeavePolicyDto("Short leave", null, LeaveCategory.Annual, EntitlementType.Fixed, 3, null, null, null, 0))).EnsureSuccessStatusCode();
        // The annual policy created above grants only 3 days, so a five-day request exceeds it.
        var employee = await TenantPeople.HireAsync(_api, admin, domain, "Hadi");

        var beyond = await Refused(await admin.PostAsJsonAsync("api/Leaves/requests",
            new CreateLeaveRequestDto(employee.Id, Thursday(0), Thursday(0).AddDays(6), LeaveCategory.Annual, "Trip")));
        // Thursday to Wednesday asks for five working days. The pattern accepts the available
        // figure printed either as 3 or with trailing zeros such as 3.0.
        Assert.Matches(@"^Insufficient leave balance\. Available: 3(\.0+)? days, Requested: 5 days\.$", beyond.Message);

        var backwards = await Refused(await admin.PostAsJsonAsync("api/Leaves/requests",
            new CreateLeaveRequestDto(employee.Id, Thursday(0), Thursday(0).AddDays(-1), LeaveCategory.Annual, "Trip")));
        Assert.Equal("End date cannot be before start date", backwards.Message);
        // Neither refused request left any days held.
        Assert.Equal(0, (await BalanceAsync(admin, employee)).Unapproved);
    }

    [Fact]
    public async Task Request_holding_most_of_the_balance_can_still_be_approved()
    {
        var (domain, admin) = await TenantAsync("Hold");
        (await admin.PostAsJsonAsync("api/leave-policies",
            new CreateLeavePolicyDto("Annual leave", null, LeaveCategory.Annual, EntitlementType.Fixed, 6, null, null, null, 0))).EnsureSuccessStatusCode();
        // The entitlement is 6 here, and the five-day request below holds 5 of it while pending.
        var employee = await TenantPeople.HireAsync(_api, admin, domain, "Dana");
        var request = await CreateAsync(admin, employee.Id, Thursday(0), Thursday(0).AddDays(6));

        (await admin.PostAsJsonAsync($"api/Leaves/requests/{request.Id}/approve", new { })).EnsureSuccessStatusCode();

        // Approving a request whose own days are already held succeeds. Its 5 days move from held
        // to used, leaving 1 remaining and 0 unapproved.
        Assert.Equal((1, 0), Held(await BalanceAsync(admin, employee)));
        // Thursday to Sunday needs two working days against the one left, so the request is
        // refused.
        var second = await Refused(await admin.PostAsJsonAsync("api/Leaves/requests",
            new CreateLeaveRequestDto(employee.Id, Thursday(2), Thursday(2).AddDays(3), LeaveCategory.Annual, "More")));
        Assert.StartsWith("Insufficient leave balance", second.Message);
    }

    [Fact]
    public async Task Calendar_history_reports_and_dashboard_show_the_decisions()
    {
        var (domain, admin) = await TenantAsync("Views");
        var employee = await TenantPeople.HireAsync(_api, admin, domain, "Nour");
        // One approved two-day request, one rejected single day a week later and one pending
        // single day two weeks later, all in March.
        var approved = await CreateAsync(admin, employee.Id, Thursday(0), Thursday(0).AddDays(3));
        (await admin.PostAsJsonAsync($"api/Leaves/requests/{approved.Id}/approve", new { })).EnsureSuccessStatusCode();
        var rejected = await CreateAsync(admin, employee.Id, Thursday(1), Thursday(1));
        (await admin.PostAsJsonAsync($"api/Leaves/requests/{rejected.Id}/reject", new { })).EnsureSuccessStatusCode();
        await CreateAsync(admin, employee.Id, Thursday(2), Thursday(2));
        var year = Thursday(0).Year;

        // month=3 fits every request here. Thursday(0) falls on March 1 to 7, so Thursday(2) is at
        // most March 21.
        var calendar = await admin.GetFromJsonAsync<LeaveCalendarDto>($"api/Leaves/calendar?year={year}&month=3");
        // Keeps only the days carrying an annual entry for this employee. Name is first plus last
        // name, which is how the calendar shows it.
        var days = calendar!.Days.Where(d => d.Entries.Any(e => e.EmployeeName == employee.Name && e.LeaveTypeKey == "Annual"))
            .Select(d => d.DayNumber!.Value).ToList();
        // The approved request shows on all four calendar days from Thursday to Sunday, weekend
        // included. The rejected and pending days do not show.
        Assert.Equal(Enumerable.Range(Thursday(0).Day, 4), days);

        // Category=0 history holds one row per decision, so the still pending request adds no row.
        var history = await admin.GetFromJsonAsync<PagedResult<LeaveHistoryRowDto>>("api/Leaves/history?Category=0&Page=1&PageSize=10");
        Assert.Equal(new[] { "Approved", "Rejected" }, history!.Items.Select(r => r.Action).Order());
        Assert.All(history.Items, r => Assert.Equal(AdminEmail, r.PerformedBy));

        // The March report counts the two approved working days, names annual leave as most used,
        // and counts the rejected request once.
        var report = await admin.GetFromJsonAsync<LeaveReportsSummaryDto>($"api/Leaves/reports/summary?from={year}-03-01&to={year}-03-31");
        Assert.Equal((2, "Annual Leave", 1), (report!.TotalLeaveDays, report.MostUsedLeaveType, report.UnpaidOrRejectedCount));
        Assert.Equal(2, Assert.Single(report.Distribution).Days);

        var dashboard = await admin.GetFromJsonAsync<LeaveDashboardDto>("api/Leaves/dashboard");
        // Exactly one request in each state.
        Assert.Equal((1, 1, 1), (dashboard!.PendingCount, dashboard.ApprovedCount, dashboard.RejectedCount));
        // Searching by the unique last name with Status=0 returns only the pending request, which
        // starts on Thursday(2).
        var pending = await admin.GetFromJsonAsync<PagedResult<LeaveRequestListDto>>($"api/Leaves/requests?SearchTerm={employee.LastName}&Status=0&Page=1&PageSize=10");
        Assert.Equal(Thursday(2), Assert.Single(pending!.Items).StartDate);
    }

    [Fact]
    public async Task Updating_a_pending_request_moves_its_held_days_and_deleting_it_releases_them()
    {
        var (domain, admin) = await TenantAsync("Edit");
        var employee = await TenantPeople.HireAsync(_api, admin, domain, "Karim");
        var request = await CreateAsync(admin, employee.Id, Thursday(0), Thursday(0).AddDays(3));

        // Widening the pending request from two to five working days raises its held days to 5.
        // Remaining therefore falls from 23 to 20.
        var updated = await Ok<LeaveRequestDetailDto>(await admin.PutAsJsonAsync($"api/Leaves/requests/{request.Id}",
            new UpdateLeaveRequestDto(request.Id, Thursday(0), Thursday(0).AddDays(6), LeaveCategory.Annual, "Longer")));
        Assert.Equal(5, updated.Days);
        Assert.Equal((20, 5), Held(await BalanceAsync(admin, employee)));

        // Switching it to a single sick day leaves the annual balance row with 25 remaining and
        // nothing held. The balance row follows annual leave only.
        var moved = await Ok<LeaveRequestDetailDto>(await admin.PutAsJsonAsync($"api/Leaves/requests/{request.Id}",
            new UpdateLeaveRequestDto(request.Id, Thursday(0), Thursday(0), LeaveCategory.Sick, "Unwell")));
        Assert.Equal("Sick Leave", moved.LeaveType);
        Assert.Equal((25, 0), Held(await BalanceAsync(admin, employee)));

        // Delete answers true, and reading the request afterwards gives 404.
        Assert.True(await Ok<bool>(await admin.DeleteAsync($"api/Leaves/requests/{request.Id}")));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/Leaves/requests/{request.Id}")).StatusCode);
        // The employee's own leave-type list shows no pending sick days, so deletion released the
        // day the update had moved there.
        var sick = (await employee.Client.GetFromJsonAsync<List<MobileLeaveTypeOptionDto>>("api/mobile/requests/leave-types"))!
            .Single(t => t.Category == LeaveCategory.Sick);
        Assert.Equal(0m, sick.Pending);
        // Updating the deleted request with an end before its start still answers 400 with
        // ValidationFailed rather than 404. The date check therefore runs before the request is
        // looked up.
        var backwards = await Refused(await admin.PutAsJsonAsync($"api/Leaves/requests/{request.Id}",
            new UpdateLeaveRequestDto(request.Id, Thursday(0), Thursday(0).AddDays(-2), LeaveCategory.Annual, "")));
        Assert.Equal("ValidationFailed", backwards.ErrorCode);
    }

    [Fact]
    public async Task Half_day_holds_half_a_day_and_must_fall_on_one_working_day()
    {
        var (domain, admin) = await TenantAsync("Half");
        var employee = await TenantPeople.HireAsync(_api, admin, domain, "Yara");

        // A half day on a single working Thursday.
        var half = await CreateAsync(admin, employee.Id, Thursday(0), Thursday(0), isHalfDay: true);
        (await admin.PostAsJsonAsync($"api/Leaves/requests/{half.Id}/approve", new { })).EnsureSuccessStatusCode();
        var annual = (await employee.Client.GetFromJsonAsync<List<MobileLeaveTypeOptionDto>>("api/mobile/requests/leave-types"))!
            .Single(t => t.Category == LeaveCategory.Annual);
        // Half a day is used, leaving 24.5 of the 25.
        Assert.Equal((0.5m, 24.5m), (annual.Used, annual.RemainingBalance));

        // Thursday to Sunday with the half-day flag spans four calendar days, so it is refused
        // even though only two of them are working days.
        var twoDays = await Refused(await admin.PostAsJsonAsync("api/Leaves/requests",
            new CreateLeaveRequestDto(employee.Id, Thursday(1), Thursday(1).AddDays(3), LeaveCategory.Annual, "", true)));
        Assert.Equal("Half-day leave must be a single calendar day", twoDays.Message);
        // A half day on Friday is a single calendar day but not a working day, so it fails on the
        // business-day count instead.
        var friday = await Refused(await admin.PostAsJsonAsync("api/Leaves/requests",
            new CreateLeaveRequestDto(employee.Id, Thursday(1).AddDays(1), Thursday(1).AddDays(1), LeaveCategory.Annual, "", true)));
        Assert.Equal("No business days in the selected range", friday.Message);
    }

    [Fact]
    public async Task Request_overlapping_a_pending_or_approved_one_is_refused()
    {
        var (domain, admin) = await TenantAsync("Overlap");
        var employee = await TenantPeople.HireAsync(_api, admin, domain, "Ziad");
        // Once the first request is rejected it stops blocking, and the same overlapping request
        // is then accepted.
        var first = await CreateAsync(admin, employee.Id, Thursday(0), Thursday(0).AddDays(3));

        // Starts on the Sunday the first request ends on and uses the sick category. Sharing one
        // day is enough to overlap, whatever the category.
        var overlapping = new CreateLeaveRequestDto(employee.Id, Thursday(0).AddDays(3), Thursday(0).AddDays(5), LeaveCategory.Sick, "");
        var refused = await Refused(await admin.PostAsJsonAsync("api/Leaves/requests", overlapping));
        Assert.Equal("The employee already has a leave request overlapping these dates", refused.Message);
        // A single day a week later, which does not touch the first request.
        var second = await CreateAsync(admin, employee.Id, Thursday(1), Thursday(1));
        // Moving the second request to start on the first request's last day is refused with the
        // same message, so updates are checked for overlap too.
        Assert.Equal(refused.Message, (await Refused(await admin.PutAsJsonAsync($"api/Leaves/requests/{second.Id}",
            new UpdateLeaveRequestDto(second.Id, Thursday(0).AddDays(3), Thursday(1), LeaveCategory.Annual, "")))).Message);

        (await admin.PostAsJsonAsync($"api/Leaves/requests/{first.Id}/reject", new { })).EnsureSuccessStatusCode();
        (await admin.PostAsJsonAsync("api/Leaves/requests", overlapping)).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task Employee_files_own_leave_permission_and_correction_requests()
    {
        var (domain, admin) = await TenantAsync("Mobile");
        var employee = await TenantPeople.HireAsync(_api, admin, domain, "Rami");
        // The employee's own signed-in client. The mobile routes act for the employee linked to
        // the signed-in account.
        var me = employee.Client;

        var types = await me.GetFromJsonAsync<List<MobileLeaveTypeOptionDto>>("api/mobile/requests/leave-types");
        // The employee is offered exactly these four categories, in this order.
        Assert.Equal(new[] { LeaveCategory.Annual, LeaveCategory.Sick, LeaveCategory.Casual, LeaveCategory.Unpaid }, types!.Select(t => t.Category));
        var preview = await me.GetFromJsonAsync<MobileLeaveBalancePreviewDto>(
            $"api/mobile/requests/leave-preview?category=0&startDate={Thursday(0):yyyy-MM-dd}&endDate={Thursday(0).AddDays(3):yyyy-MM-dd}");
        // Annual leave from Thursday to Sunday: 2 working days, leaving 25 − 2 = 23, which is
        // enough balance.
        Assert.Equal((2, 23m, true), (preview!.TotalDays, preview.BalanceAfterRequest, preview.HasSufficientBalance));

        var leave = await Ok<MobileRequestSubmitResultDto>(await me.PostAsJsonAsync("api/mobile/requests/leave",
            new CreateMobileLeaveRequestDto(LeaveCategory.Annual, Thursday(0), Thursday(0).AddDays(3), "Family")));
        // The submitted request shows its duration as 2 Days and starts Pending.
        Assert.Equal((MobileRequestType.Leave, "2 Days", LeaveRequestStatus.Pending), (leave.RequestType, leave.DurationDisplay, leave.Status));
        // Permission and correction dates are taken relative to today, unlike the March leave
        // dates.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        var permission = await Ok<MobileRequestSubmitResultDto>(await me.PostAsJsonAsync("api/mobile/requests/permission",
            new CreateMobilePermissionRequestDto(today.AddDays(7), new TimeSpan(10, 0, 0), new TimeSpan(12, 0, 0), "Bank")));
        // A permission from 10:00 to 12:00 is shown as 2 Hours.
        Assert.Equal("2 Hours", permission.DurationDisplay);
        // The same correction is posted twice so the second post hits the duplicate check.
        var correction = new CreateMobileAttendanceCorrectionDto(today.AddDays(-1), new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0), "Forgot");
        (await me.PostAsJsonAsync("api/mobile/requests/attendance-correction", correction)).EnsureSuccessStatusCode();

        Assert.Equal("A pending attendance correction already exists for this date",
            (await Refused(await me.PostAsJsonAsync("api/mobile/requests/attendance-correction", correction))).Message);
        // A from time of 12:00 with a to time of 10:00 is refused. This call leaves out the fourth
        // argument.
        Assert.Equal("To time must be after From time", (await Refused(await me.PostAsJsonAsync("api/mobile/requests/permission",
            new CreateMobilePermissionRequestDto(today, new TimeSpan(12, 0, 0), new TimeSpan(10, 0, 0))))).Message);
        var mine = await me.GetFromJsonAsync<PagedResult<MobileRequestListItemDto>>("api/mobile/requests");
        // Three stored requests: leave, permission and correction. The two refused posts added
        // nothing.
        Assert.Equal(3, mine!.TotalCount);
        var list = await admin.GetFromJsonAsync<PagedResult<LeaveRequestListDto>>("api/Leaves/requests?Page=1&PageSize=10");
        // The admin's leave list holds only the leave request, so permission and correction
        // requests are kept out of it.
        Assert.Equal(employee.Id, Assert.Single(list!.Items).EmployeeId);

        // The employee's client may not approve requests and gets 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await me.PostAsJsonAsync($"api/Leaves/requests/{leave.Id}/approve", new { })).StatusCode);
        // The admin account has no employee record, so the mobile list refuses it with 400.
        Assert.Equal("Your account is not linked to an employee record.", (await Refused(await admin.GetAsync("api/mobile/requests"))).Message);
    }

    [Fact]
    public async Task Policies_are_listed_updated_and_deleted()
    {
        var (_, admin) = await TenantAsync("Policies");
        // A sick policy of 12 days first, then an annual policy of 21.
        var sick = await Ok<LeavePolicyDto>(await admin.PostAsJsonAsync("api/leave-policies",
            new CreateLeavePolicyDto("Sick leave", null, LeaveCategory.Sick, EntitlementType.Fixed, 12, null, null, null, 1)));
        await Ok<LeavePolicyDto>(await admin.PostAsJsonAsync("api/leave-policies",
            new CreateLeavePolicyDto("Annual leave", null, LeaveCategory.Annual, EntitlementType.Fixed, 21, null, null, null, 0)));

        // The update raises sick leave to 14, adds a description and clears the active flag.
        var updated = await Ok<LeavePolicyDto>(await admin.PutAsJsonAsync($"api/leave-policies/{sick.Id}",
            new UpdateLeavePolicyDto(sick.Id, "Sick leave", "Paid", LeaveCategory.Sick, EntitlementType.Fixed, 14, null, null, null, false, 1)));
        Assert.Equal((14m, false), (updated.AnnualEntitlement, updated.IsActive));
        // The full list still includes the inactive sick policy.
        Assert.Equal(new[] { "Annual leave", "Sick leave" }, (await admin.GetFromJsonAsync<List<LeavePolicyDto>>("api/leave-policies"))!.Select(p => p.Name));
        // The active list leaves out the inactive sick policy.
        Assert.Equal("Annual leave", Assert.Single((await admin.GetFromJsonAsync<List<LeavePolicyDto>>("api/leave-policies/active"))!).Name);
        Assert.Empty((await admin.GetFromJsonAsync<List<LeavePolicyDto>>("api/leave-policies/by-category/1"))!);
        Assert.Equal("Annual entitlement cannot be negative", (await Refused(await admin.PostAsJsonAsync("api/leave-policies",
            new CreateLeavePolicyDto("Bad", null, LeaveCategory.Casual, EntitlementType.Fixed, -1, null, null, null, 0)))).Message);

        // Delete answers true, and the policy then reads as 404.
        Assert.True(await Ok<bool>(await admin.DeleteAsync($"api/leave-policies/{sick.Id}")));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/leave-policies/{sick.Id}")).StatusCode);
    }

    [Fact]
    public async Task Default_policies_are_seeded_once()
    {
        var (_, admin) = await TenantAsync("Seed");
        // Seeding answers true on both calls.
        Assert.True(await Ok<bool>(await admin.PostAsync("api/leave-policies/seed-defaults", null)));
        Assert.True(await Ok<bool>(await admin.PostAsync("api/leave-policies/seed-defaults", null)));

        var policies = (await admin.GetFromJsonAsync<List<LeavePolicyDto>>("api/leave-policies"))!;
        // Exactly six policies, in this order, after two seed calls, so the second call added no
        // duplicates.
        Assert.Equal([(LeaveCategory.Annual, 25m), (LeaveCategory.Sick, 10m), (LeaveCategory.Casual, 5m), (LeaveCategory.Personal, 5m),
            (LeaveCategory.Maternity, 90m), (LeaveCategory.Unpaid, 30m)], policies.Select(p => (p.Category, p.AnnualEntitlement)));
    }

    /// <summary>The Thursday <paramref name="week"/> weeks after the first Thursday of March this year.</summary>
    private static DateOnly Thursday(int week)
    {
        // Walks forward from March 1 to its first Thursday; if March 1 is a Saturday, it steps
        // five days to March 6. Thursday(0) therefore lands on March 1 to 7, and Thursday(3) on
        // March 28 at most.
        var day = new DateOnly(DateTime.UtcNow.Year, 3, 1);
        while (day.DayOfWeek != DayOfWeek.Thursday)
            day = day.AddDays(1);
        return day.AddDays(7 * week);
    }

    /// <summary>
    /// Pairs remaining and unapproved days so a test can compare both in one tuple assertion.
    /// </summary>
    private static (int Remaining, int Unapproved) Held(LeaveBalanceRowDto row) => (row.Remaining, row.Unapproved);

    private async Task<(string Domain, HttpClient Admin)> TenantAsync(string name)
    {
        // Each test passes its own name, so the new tenant's requests, balances and counts hold
        // only that test's employees.
        var domain = await _api.CreateTenantAsync(name, AdminEmail, AdminPassword);
        return (domain, await _api.TenantClientAsync(domain, AdminEmail, AdminPassword));
    }

    /// <summary>
    /// Files an annual request with a fixed reason and asserts success. Half-day stays off unless
    /// asked for.
    /// </summary>
    private static async Task<LeaveRequestDetailDto> CreateAsync(HttpClient admin, Guid employeeId, DateOnly start, DateOnly end,
        bool isHalfDay = false) =>
        await Ok<LeaveRequestDetailDto>(await admin.PostAsJsonAsync("api/Leaves/requests",
            new CreateLeaveRequestDto(employeeId, start, end, LeaveCategory.Annual, "Time off", isHalfDay)));

    private static async Task<LeaveBalanceRowDto> BalanceAsync(HttpClient admin, TenantPeople.Person employee)
    {
        // Searches balances by the employee's random last name. Assert.Single fails the test if
        // there is no matching row or more than one.
        var page = await admin.GetFromJsonAsync<PagedResult<LeaveBalanceRowDto>>(
            $"api/Leaves/balances?SearchTerm={employee.LastName}&Page=1&PageSize=10");
        return Assert.Single(page!.Items);
    }

    internal static async Task<T> Ok<T>(HttpResponseMessage response)
    {
        // The response body is the failure message, so a failed call shows the server's error
        // text.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    internal static async Task<ErrorBody> Refused(HttpResponseMessage response)
    {
        // Only a 400 counts as refused; any other status fails the test here before the body is
        // read.
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ErrorBody>())!;
    }

    /// <summary>
    /// The error body the API returns: the Message text, a list of Errors and an optional ErrorCode
    /// such as ValidationFailed.
    /// </summary>
    internal record ErrorBody(string Message, List<string> Errors, string? ErrorCode);
}

/// <summary>
/// Employees with a sign-in account, made through the API as the client makes them (POST
/// api/employees, then its finalize route with login and invitation); each signs in with the
/// password of their invitation (sent quoted-printable).
/// </summary>
internal static class TenantPeople
{
    /// <summary>
    /// Id is the employee record and Name is first plus last name. LastName is the unique search
    /// key, and Client is signed in as this employee.
    /// </summary>
    public record Person(Guid Id, string Name, string LastName, HttpClient Client);

    public static async Task<Person> HireAsync(ApiFactory api, HttpClient admin, string domain, string firstName)
    {
        // Six hex digits of a new GUID make the last name unique, for example Lee3fa9c1, so
        // searches by it find exactly one person.
        var lastName = "Lee" + Guid.NewGuid().ToString("N")[..6];
        var email = $"{firstName}.{lastName}@staff.test".ToLowerInvariant();
        var employee = await LeavesTests.Ok<EmployeeDto>(await admin.PostAsJsonAsync("api/employees", new { firstName, lastName, email }));
        // Finalizing turns on system login and sends the invitation mail that the password is read
        // from.
        Assert.True(await LeavesTests.Ok<bool>(await admin.PostAsJsonAsync($"api/employees/{employee.Id}/finalize",
            new FinalizeEmployeeDto(SendInvitationEmail: true, EnableSystemLogin: true))));

        string invitation;
        // Reads the captured mail under a lock on the list itself. The latest message naming this
        // email, in any letter case, is taken as the invitation.
        lock (api.Mail.Messages)
            invitation = api.Mail.Messages.Last(m => m.Contains(email, StringComparison.OrdinalIgnoreCase));
        // Undoes quoted-printable encoding. It first drops soft line breaks (an = at a line end),
        // then turns each =XX hex pair into that character, so =3D becomes =.
        var body = Regex.Replace(Regex.Replace(invitation, @"=\r?\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        // The password is the run of non-space characters after Temporary password: in the decoded
        // body.
        var password = Regex.Match(body, @"Temporary password: (\S+)").Groups[1].Value;
        // Signs in to the tenant as the new employee with that password.
        return new Person(employee.Id, $"{firstName} {lastName}", lastName, await api.TenantClientAsync(domain, email, password));
    }
}
