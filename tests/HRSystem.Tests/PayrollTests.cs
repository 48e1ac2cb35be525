/*
 * Tests payroll end to end over HTTP: each test builds its own tenant with SetUpMonthAsync, which
 * seeds the default components, adds a MEAL formula component, three salaried employees and their
 * sent timesheets, then creates and by default processes a run for last month. The tests then
 * drive the API through adjustments, status moves, per-employee salary sending, statements,
 * reports and the mobile payslip. Expected amounts come from the fixed salaries and timesheets, so
 * a change to any of them shifts every figure asserted. InTenantAsync writes straight into a
 * tenant's database for data the API is not used to create, and the race test uses it to hold a
 * rival transaction open. GetAsync, PostAsync and ExpectFailureAsync turn HTTP status checks into
 * assertions, so a failure message shows the status code and body.
 */
using System.Net;
using System.Net.Http.Json;
using HRSystem.Api.Controllers;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Application.DTOs.PayrollComponent;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using HRSystem.Infrastructure.Tenancy;
using HRSystem.Tests.Support;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace HRSystem.Tests;

/// <summary>
/// A month's payroll for three salaried employees with sent timesheets (Ben has two late hours and
/// two days of unpaid leave), with the default components plus a formula component MEAL = 5% of
/// basic: the run's lines, an adjustment, the status moves, statements, reports and the employee's
/// own payslip.
/// </summary>
public class PayrollTests : IClassFixture<ApiFactory>
{
    private const string AdminEmail = "admin@payroll.test";
    private const string AdminPassword = "Admin#12345";
    private const string EmployeePassword = "Staff#12345";
    /// <summary>
    /// Computed once per test process as the month before the current UTC date, so every tenant's
    /// run, timesheets and adjustments share one period.
    /// </summary>
    private static readonly DateOnly Period = DateOnly.FromDateTime(DateTime.UtcNow).AddMonths(-1);

    private readonly ApiFactory _api;

    public PayrollTests(ApiFactory api) => _api = api;

    /// <summary>
    /// Carries what the tests need after setup: the admin client, the tenant's domain for direct
    /// database access, the run id and the three employee ids.
    /// </summary>
    private record Month(HttpClient Client, string Domain, Guid RunId, Guid Ada, Guid Ben, Guid Cy);

    /// <summary>
    /// Matches the JSON error body that ExpectFailureAsync reads, with the top-level message plus
    /// any validation messages.
    /// </summary>
    private record ErrorBody(string Message, List<string> Errors, string? ErrorCode);

    [Fact]
    public async Task Component_with_a_formula_is_defined_and_applied()
    {
        var month = await SetUpMonthAsync("PayComponents");

        var meal = await GetAsync<PayrollComponentDto>(month.Client, "api/payroll/components/by-code/MEAL");
        // The formula text is stored as written, and the 5% meal allowance is worked out from the
        // basic salary when the run is processed.
        Assert.Equal("Round(Basic * 0.05, 2)", meal.FormulaExpression);
        Assert.Contains(await GetAsync<List<PayrollComponentDto>>(month.Client, "api/payroll/components/active"), c => c.Code == "MEAL");

        var statement = await StatementAsync(month, month.Ada);
        // Ada's basic salary is 5000, so 5% gives 250; the test expects exactly that amount
        // between TotalEarnings and the sum of the listed Earnings items.
        Assert.Equal(5000m * 0.05m, statement.TotalEarnings - statement.Earnings.Sum(e => e.Amount));
    }

    [Fact]
    public async Task Run_lines_are_computed_from_salary_and_timesheet()
    {
        var month = await SetUpMonthAsync("PayLines");

        var lines = await LinesAsync(month);
        Assert.Equal(3, lines.Count);
        var ada = lines[month.Ada];
        // Ada has 20 present days, so she gets her full base of 5000 and no additions; her
        // deductions and net of 5837.5 are fixed by the seeded default components.
        Assert.Equal((5000m, 0m, 1562.5m, 5837.5m), (ada.BaseSalary, ada.Additions, ada.Deductions, ada.NetPay));
        var ben = lines[month.Ben];
        // Ben's two unpaid leave days give 18 of 20 paid days, so 8650 × 18 / 20 = 7785.
        Assert.Equal(8650m * 18 / 20, ben.BaseSalary);
        Assert.Equal((2366.85m, 8904.30m), (ben.Deductions, ben.NetPay));

        var late = (await StatementAsync(month, month.Ben)).Deductions.Single(d => d.Label.StartsWith("Late"));
        // The late deduction uses the prorated base as hourly pay over 173 hours: 7785 / 173 = 45,
        // times 2 late hours gives 90.00.
        Assert.Equal(Math.Round(7785m / 173 * 2, 2), late.Amount);
    }

    [Fact]
    public async Task Bonus_adjustment_changes_one_net_pay_and_the_totals()
    {
        var month = await SetUpMonthAsync("PayBonus");
        var before = await GetAsync<PayrollRunDto>(month.Client, $"api/payroll/runs/{month.RunId}");

        await PostAsync<PayrollAdjustmentDto>(month.Client, "api/payroll/adjustments", new CreatePayrollAdjustmentDto(
            month.Ada, month.RunId, PayrollAdjustmentType.Bonus, 500m, Period, "Target met"));
        var after = await PostAsync<PayrollRunDto>(month.Client, $"api/payroll/runs/{month.RunId}/process", null);

        var lines = await LinesAsync(month);
        Assert.Equal((500m, 5837.5m + 500m), (lines[month.Ada].Additions, lines[month.Ada].NetPay));
        // Ben's net matches the untouched run, so the bonus changes only the line it was made for.
        Assert.Equal(8904.30m, lines[month.Ben].NetPay);
        Assert.Equal(before.TotalNetPay + 500m, after.TotalNetPay);
        Assert.Equal(before.TotalAdditions + 500m, after.TotalAdditions);
        var summary = await GetAsync<PayrollAdjustmentSummaryDto>(month.Client,
            $"api/payroll/adjustments/summary?year={Period.Year}&month={Period.Month}&payrollRunId={month.RunId}");
        // The summary holds bonuses 500, deductions 0 and a count of one adjustment for this run.
        Assert.Equal(new PayrollAdjustmentSummaryDto(500m, 0m, 1), summary);
    }

    [Fact]
    public async Task Run_is_processed_finalized_and_paid()
    {
        var month = await SetUpMonthAsync("PayMoves");
        // Sending Ada's salary before finalizing marks her entry as paid and leaves Ben's and Cy's
        // as they were.
        await PostAsync<PayrollDashboardRowDto>(month.Client, $"api/payroll/runs/{month.RunId}/employees/{month.Ada}/send-salary", null);

        Assert.Equal(PayrollRunStatus.Finalized, (await TransitionAsync(month, PayrollRunStatus.Finalized)).Status);
        var finalized = await GetAsync<PayrollDashboardDto>(month.Client, $"api/payroll/dashboard?payrollRunId={month.RunId}");
        // Finalizing keeps Ada's entry as paid; moving the run to Paid then marks every remaining
        // entry paid too.
        Assert.Equal(PayrollEntryStatus.Paid, finalized.Rows.Single(r => r.EmployeeId == month.Ada).Status);
        var paid = await TransitionAsync(month, PayrollRunStatus.Paid);
        Assert.Equal(PayrollRunStatus.Paid, paid.Status);
        Assert.NotNull(paid.PaidAt);
        var dashboard = await GetAsync<PayrollDashboardDto>(month.Client, $"api/payroll/dashboard?payrollRunId={month.RunId}");
        Assert.All(dashboard.Rows, e => Assert.Equal(PayrollEntryStatus.Paid, e.Status));
    }

    [Fact]
    public async Task Second_run_for_the_same_period_is_refused()
    {
        var month = await SetUpMonthAsync("PayTwice");

        // The fixture already created a run for Period, so a second plain create for the same year
        // and month is refused.
        await ExpectFailureAsync(month.Client.PostAsJsonAsync("api/payroll/runs",
            new CreatePayrollRunDto(Period.Year, Period.Month, null)), "already exists for this period");
        var start = new DateOnly(Period.Year, Period.Month, 1);
        // The timesheet route covers the same month from its first to its last day, and instead of
        // failing it returns the existing processed run.
        var again = await PostAsync<PayrollRunDto>(month.Client, "api/payroll/runs/from-timesheets",
            new PayrollPeriodRequest(start, start.AddMonths(1).AddDays(-1)));
        Assert.Equal((month.RunId, PayrollRunStatus.Processed), (again.Id, again.Status));
    }

    [Fact]
    public async Task Run_of_a_racing_request_is_refused_by_the_unique_period()
    {
        // The run is left unprocessed; the race uses a separate period, so this tenant's own run
        // plays no part in it.
        var month = await SetUpMonthAsync("PayRace", process: false);

        // A rival transaction holds an uncommitted run for the period: the service's look-up misses
        // it, and its insert waits on UX_PayrollRuns_Period until the rival commits.
        await InTenantAsync(month.Domain, async (db, _) =>
        {
            // Beginning the transaction on the test's context keeps the rival row uncommitted
            // while the API request runs on its own connection.
            await using var rival = await db.Database.BeginTransactionAsync();
            db.Add(new PayrollRun { PeriodYear = 2001, PeriodMonth = 1, Currency = "EGP" });
            await db.SaveChangesAsync();
            // The request is started but not awaited, so it can run into the rival's lock while
            // the test still holds the transaction.
            var create = month.Client.PostAsJsonAsync("api/payroll/runs", new CreatePayrollRunDto(2001, 1, null));
            // A second raw connection is needed because the context's connection is busy inside
            // the open transaction.
            await using var probe = new NpgsqlConnection(db.Database.GetConnectionString());
            await probe.OpenAsync();
            await using var waiting = new NpgsqlCommand(
                "SELECT count(*) FROM pg_stat_activity WHERE datname = current_database() AND wait_event_type = 'Lock'", probe);
            // Polls every 50 ms until the request has finished or some session in the database
            // shows a lock wait, and only then lets the rival commit.
            while (!create.IsCompleted && (long)(await waiting.ExecuteScalarAsync())! == 0)
                await Task.Delay(50);
            await rival.CommitAsync();
            // After the rival commits, the waiting insert hits the unique period index, and the
            // API reports it as the same duplicate-period error as the look-up case.
            await ExpectFailureAsync(create, "already exists for this period");
        });
    }

    [Fact]
    public async Task Pay_statement_and_reports_agree_with_the_lines()
    {
        var month = await SetUpMonthAsync("PayReports");
        await TransitionAsync(month, PayrollRunStatus.Paid);
        var lines = (await LinesAsync(month)).Values.ToList();
        // The statements are fetched in parallel in the same order as the lines, which the
        // order-sensitive comparison below relies on.
        var statements = await Task.WhenAll(lines.Select(l => StatementAsync(month, l.EmployeeId)));

        // For each statement, net equals earnings minus deductions and its deduction items add up
        // to the stated total.
        Assert.All(statements, s => Assert.Equal(s.TotalEarnings - s.TotalDeductions, s.NetSalary));
        Assert.All(statements, s => Assert.Equal(s.TotalDeductions, s.Deductions.Sum(d => d.Amount)));
        Assert.Equal(lines.Select(l => l.NetPay), statements.Select(s => s.NetSalary));

        var query = $"year={Period.Year}&month={Period.Month}";
        var summary = await GetAsync<PayrollReportsSummaryDto>(month.Client, $"api/payroll/reports/summary?{query}");
        // TotalPayroll is expected to equal the sum of gross earnings and not of net pay.
        Assert.Equal(statements.Sum(s => s.TotalEarnings), summary.TotalPayroll);
        Assert.Equal(lines.Sum(l => l.Deductions), summary.TotalDeductions);
        var allocation = await GetAsync<PayrollAllocationDto>(month.Client, $"api/payroll/reports/allocation?{query}");
        Assert.Equal(lines.Sum(l => l.NetPay), allocation.NetPay);
        // Only last month has a run in this tenant, so the three-month trend holds exactly one
        // entry.
        var trend = Assert.Single(await GetAsync<List<PayrollTrendMonthDto>>(month.Client, "api/payroll/reports/trends?months=3"));
        Assert.Equal(lines.Sum(l => l.NetPay), trend.NetPay);
        var rows = await GetAsync<PagedResult<PayrollReportEmployeeRowDto>>(month.Client,
            $"api/payroll/reports/employee-breakdown?PayrollRunId={month.RunId}&Search=Ben");
        Assert.Equal(lines.Single(l => l.EmployeeId == month.Ben).NetPay, Assert.Single(rows.Items).NetPay);
    }

    [Fact]
    public async Task Employee_sees_the_same_net_on_the_mobile_payslip()
    {
        var month = await SetUpMonthAsync("PayMobile");
        await TransitionAsync(month, PayrollRunStatus.Paid);
        var net = (await LinesAsync(month))[month.Ada].NetPay;
        // The client logs in as the employee user that SetUpMonthAsync linked to Ada.
        var ada = await _api.TenantClientAsync(month.Domain, "ada@payroll.test", EmployeePassword);

        var summary = await GetAsync<MobilePayrollSummaryDto>(ada, $"api/mobile/payroll/summary?year={Period.Year}&month={Period.Month}");
        Assert.Equal((net, "Paid"), (summary.NetSalary, summary.StatusName));
        var slip = Assert.Single((await GetAsync<PagedResult<MobilePayslipListItemDto>>(ada, "api/mobile/payroll/payslips")).Items);
        var detail = await GetAsync<MobilePayslipDetailDto>(ada, $"api/mobile/payroll/payslips/{slip.PayrollRunId}");
        Assert.Equal((net, net), (slip.NetPay, detail.NetSalary));

        // The employee role cannot create runs, so the admin-only route returns 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await ada.PostAsJsonAsync("api/payroll/runs", new CreatePayrollRunDto(2001, 1, null))).StatusCode);
        // The admin user has no linked employee, so the mobile summary has no employee to report
        // on and returns 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await month.Client.GetAsync("api/mobile/payroll/summary")).StatusCode);
    }

    [Fact]
    public async Task Illegal_status_moves_and_reprocessing_a_locked_run_are_refused()
    {
        var month = await SetUpMonthAsync("PayIllegal", process: false);
        // The run is still Draft, so a direct move to Processed is refused; only the process
        // endpoint can set that status.
        await ExpectFailureAsync(month.Client.PostAsJsonAsync($"api/payroll/runs/{month.RunId}/transition",
            new { targetStatus = PayrollRunStatus.Processed }), "Process the run first");

        await PostAsync<PayrollRunDto>(month.Client, $"api/payroll/runs/{month.RunId}/process", null);
        // Once processed, asking for Processed again is not an allowed transition.
        await ExpectFailureAsync(month.Client.PostAsJsonAsync($"api/payroll/runs/{month.RunId}/transition",
            new { targetStatus = PayrollRunStatus.Processed }), "Invalid status transition");
        await TransitionAsync(month, PayrollRunStatus.Finalized);
        // After finalizing, cancelling the run, reprocessing it and sending a salary from it are
        // all refused.
        await ExpectFailureAsync(month.Client.PostAsJsonAsync($"api/payroll/runs/{month.RunId}/transition",
            new { targetStatus = PayrollRunStatus.Cancelled }), "Invalid status transition");
        await ExpectFailureAsync(month.Client.PostAsync($"api/payroll/runs/{month.RunId}/process", null), "Cannot recalculate");
        await ExpectFailureAsync(month.Client.PostAsync($"api/payroll/runs/{month.RunId}/employees/{month.Ada}/send-salary", null), "locked");
        // A value outside PayrollRunStatus fails validation, and the error names the TargetStatus
        // field.
        await ExpectFailureAsync(month.Client.PostAsJsonAsync($"api/payroll/runs/{month.RunId}/transition",
            new { targetStatus = 9 }), "Target Status");
    }

    [Fact]
    public async Task Salary_sent_line_by_line_pays_the_run_and_locks_its_adjustments()
    {
        var month = await SetUpMonthAsync("PaySend");

        var row = await PostAsync<PayrollDashboardRowDto>(month.Client, $"api/payroll/runs/{month.RunId}/employees/{month.Ada}/send-salary", null);
        Assert.Equal(PayrollEntryStatus.Paid, row.Status);
        // A line can be sent only once, so a second send for Ada is refused.
        await ExpectFailureAsync(month.Client.PostAsync($"api/payroll/runs/{month.RunId}/employees/{month.Ada}/send-salary", null), "already been sent");
        // Once any salary in the run is sent, new adjustments for that run and reprocessing are
        // both refused.
        await ExpectFailureAsync(month.Client.PostAsJsonAsync("api/payroll/adjustments", new CreatePayrollAdjustmentDto(
            month.Ben, month.RunId, PayrollAdjustmentType.Deduction, 50m, Period, "Late")), "after salary payments have started");
        await ExpectFailureAsync(month.Client.PostAsync($"api/payroll/runs/{month.RunId}/process", null), "salary payments have started");

        await PostAsync<PayrollDashboardRowDto>(month.Client, $"api/payroll/runs/{month.RunId}/employees/{month.Ben}/send-salary", null);
        await PostAsync<PayrollDashboardRowDto>(month.Client, $"api/payroll/runs/{month.RunId}/employees/{month.Cy}/send-salary", null);
        // After the last of the three lines is sent, the run itself becomes Paid.
        Assert.Equal(PayrollRunStatus.Paid, (await GetAsync<PayrollRunDto>(month.Client, $"api/payroll/runs/{month.RunId}")).Status);
    }

    [Fact]
    public async Task Deduction_adjustment_edited_and_deleted_follows_into_the_net_pay()
    {
        var month = await SetUpMonthAsync("PayDeduct");
        // No run id is given, so the adjustment is attached only by employee and period and still
        // applies when the run is reprocessed.
        var adjustment = await PostAsync<PayrollAdjustmentDto>(month.Client, "api/payroll/adjustments", new CreatePayrollAdjustmentDto(
            month.Cy, null, PayrollAdjustmentType.Deduction, 100m, Period, "Advance"));
        // An amount of zero fails validation.
        await ExpectFailureAsync(month.Client.PostAsJsonAsync("api/payroll/adjustments", new CreatePayrollAdjustmentDto(
            month.Cy, null, PayrollAdjustmentType.Deduction, 0m, Period, "Nothing")), "greater than zero");

        var updated = await month.Client.PutAsJsonAsync($"api/payroll/adjustments/{adjustment.Id}", new UpdatePayrollAdjustmentDto(
            null, PayrollAdjustmentType.Deduction, 150m, Period, "Advance"));
        updated.EnsureSuccessStatusCode();
        await PostAsync<PayrollRunDto>(month.Client, $"api/payroll/runs/{month.RunId}/process", null);
        // Cy's base net of 4784 minus the edited 150 gives 4634; the run must be reprocessed for
        // the edit to reach the line.
        Assert.Equal(4784m - 150m, (await LinesAsync(month))[month.Cy].NetPay);
        var listed = await GetAsync<PagedResult<PayrollAdjustmentDto>>(month.Client, $"api/payroll/adjustments?EmployeeId={month.Cy}");
        Assert.Equal(150m, Assert.Single(listed.Items).Amount);

        (await month.Client.DeleteAsync($"api/payroll/adjustments/{adjustment.Id}")).EnsureSuccessStatusCode();
        await PostAsync<PayrollRunDto>(month.Client, $"api/payroll/runs/{month.RunId}/process", null);
        Assert.Equal(4784m, (await LinesAsync(month))[month.Cy].NetPay);
        Assert.Equal(HttpStatusCode.NotFound, (await month.Client.GetAsync($"api/payroll/adjustments/{adjustment.Id}")).StatusCode);
    }

    [Fact]
    public async Task Run_without_sent_timesheets_cannot_be_processed()
    {
        var month = await SetUpMonthAsync("PayNoSheets", process: false);
        // The extra run is for a month with no timesheets, so processing it finds nothing to pay.
        var empty = await PostAsync<PayrollRunDto>(month.Client, "api/payroll/runs", new CreatePayrollRunDto(2001, 2, null));

        await ExpectFailureAsync(month.Client.PostAsync($"api/payroll/runs/{empty.Id}/process", null), "No sent timesheets");
        // Month 13 is outside the allowed range of 1 to 12.
        await ExpectFailureAsync(month.Client.PostAsJsonAsync("api/payroll/runs", new CreatePayrollRunDto(2001, 13, null)), "between 1 and 12");
        Assert.Equal(HttpStatusCode.NotFound, (await month.Client.GetAsync($"api/payroll/runs/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task System_components_are_locked_and_codes_are_unique()
    {
        var month = await SetUpMonthAsync("PayCodes", process: false);
        // TAX comes from the seeded defaults, which are system components that can be neither
        // updated nor deleted.
        var tax = await GetAsync<PayrollComponentDto>(month.Client, "api/payroll/components/by-code/TAX");

        // MEAL was already added by the fixture, so a second component with that code is refused.
        await ExpectFailureAsync(month.Client.PostAsJsonAsync("api/payroll/components", new CreatePayrollComponentDto(
            "MEAL", "Meal again", ComponentType.Earning, "10", null, null, null, 8)), "already exists");
        await ExpectFailureAsync(month.Client.PutAsJsonAsync($"api/payroll/components/{tax.Id}", new UpdatePayrollComponentDto(
            tax.Id, "TAX", "Tax", ComponentType.Deduction, "0", null, null, null, 1, true)), "cannot be modified");
        await ExpectFailureAsync(month.Client.DeleteAsync($"api/payroll/components/{tax.Id}"), "cannot be deleted");

        var meal = await GetAsync<PayrollComponentDto>(month.Client, "api/payroll/components/by-code/MEAL");
        (await month.Client.DeleteAsync($"api/payroll/components/{meal.Id}")).EnsureSuccessStatusCode();
        Assert.DoesNotContain(await GetAsync<List<PayrollComponentDto>>(month.Client, "api/payroll/components"), c => c.Code == "MEAL");
    }

    [Fact]
    public async Task Payroll_employee_search_and_the_plan_gate()
    {
        var month = await SetUpMonthAsync("PaySearch", process: false);
        // The search matches Ben by name and returns his email, with at most five results.
        var found = await GetAsync<List<PayrollEmployeeSearchDto>>(month.Client, "api/payroll/employees/search?q=Ben&limit=5");
        Assert.Equal((month.Ben, "ben@payroll.test"), (Assert.Single(found).Id, found[0].Email));

        // A tenant on the Starter plan gets 403 from payroll routes even with admin credentials.
        var domain = await _api.CreateTenantAsync("PayStarter", AdminEmail, AdminPassword, SubscriptionPlan.Starter);
        var starter = await _api.TenantClientAsync(domain, AdminEmail, AdminPassword);
        Assert.Equal(HttpStatusCode.Forbidden, (await starter.GetAsync("api/payroll/runs")).StatusCode);
    }

    /// <summary>
    /// Seeding, then the MEAL component, then employees, timesheets and the employee login, then
    /// the run must follow in this order: timesheets and the user need the employee ids, and the
    /// run is created only after the timesheets exist.
    /// </summary>
    private async Task<Month> SetUpMonthAsync(string name, bool process = true)
    {
        var domain = await _api.CreateTenantAsync(name, AdminEmail, AdminPassword);
        var client = await _api.TenantClientAsync(domain, AdminEmail, AdminPassword);
        // The seed endpoint returns true on success, and the test asserts on that value.
        Assert.True(await PostAsync<bool>(client, "api/payroll/components/seed-defaults", null));
        await PostAsync<PayrollComponentDto>(client, "api/payroll/components", new CreatePayrollComponentDto(
            "MEAL", "Meal allowance", ComponentType.Earning, "Round(Basic * 0.05, 2)", null, null, null, 7));

        var ada = await AddEmployeeAsync(client, "Ada", 5000m);
        var ben = await AddEmployeeAsync(client, "Ben", 8650m);
        var cy = await AddEmployeeAsync(client, "Cy", 4000m);
        // Timesheets and the mobile user go straight into the database because the tests only need
        // them to exist in their final state.
        await InTenantAsync(domain, async (db, services) =>
        {
            AddSentTimesheet(db, ada, new Timesheet { PresentDays = 20 });
            AddSentTimesheet(db, ben, new Timesheet { PresentDays = 18, UnpaidLeaveDays = 2, LateHours = 2 });
            AddSentTimesheet(db, cy, new Timesheet { PresentDays = 20 });
            // The employee login gets the seeded Employee role and is linked to Ada, which the
            // mobile test relies on.
            var role = await db.Set<Role>().SingleAsync(r => r.Name == "Employee");
            var user = new User { Email = "ada@payroll.test", EmployeeId = ada,
                PasswordHash = services.GetRequiredService<IPasswordHasher>().HashPassword(EmployeePassword) };
            user.UserRoles.Add(new UserRole { RoleId = role.Id });
            db.Add(user);
        });

        var run = await PostAsync<PayrollRunDto>(client, "api/payroll/runs", new CreatePayrollRunDto(Period.Year, Period.Month, null));
        Assert.Equal(PayrollRunStatus.Draft, run.Status);
        // With process false the run stays Draft, for tests that check transitions or processing
        // refusals themselves.
        if (process)
            Assert.Equal(PayrollRunStatus.Processed, (await PostAsync<PayrollRunDto>(client, $"api/payroll/runs/{run.Id}/process", null)).Status);
        return new Month(client, domain, run.Id, ada, ben, cy);
    }

    /// <summary>
    /// Each employee gets an email and code built from the name, so names passed here must be
    /// unique within a tenant.
    /// </summary>
    private static async Task<Guid> AddEmployeeAsync(HttpClient client, string name, decimal salary) =>
        (await PostAsync<EmployeeDto>(client, "api/employees", new
        {
            firstName = name, lastName = "Payee", email = $"{name.ToLowerInvariant()}@payroll.test", employeeCode = $"EMP-{name}",
            hireDate = new DateOnly(2020, 1, 1), employmentStatus = EmploymentStatus.Active, employmentType = EmploymentType.FullTime,
            salary, salaryCurrency = "EGP", bankAccountNumber = "1234567890"
        })).Id;

    /// <summary>
    /// A timesheet approved and sent to payroll for the period, written straight into the tenant
    /// database (its attendance is not part of payroll).
    /// </summary>
    private static void AddSentTimesheet(TenantDbContext db, Guid employeeId, Timesheet sheet)
    {
        sheet.EmployeeId = employeeId;
        // The sheet spans Period from its first to its last day, e.g. 1 to 28 in a 28-day
        // February.
        sheet.PeriodStart = new DateOnly(Period.Year, Period.Month, 1);
        sheet.PeriodEnd = sheet.PeriodStart.AddMonths(1).AddDays(-1);
        // Hours are present days times 8, e.g. 18 days gives 144 hours.
        sheet.TotalWorkHours = sheet.PresentDays * 8;
        // Only sheets with SentToPayroll status are picked up by processing, as the no-timesheets
        // test shows.
        sheet.Status = TimesheetStatus.SentToPayroll;
        sheet.SentToPayrollAt = DateTime.UtcNow;
        db.Add(sheet);
    }

    private async Task InTenantAsync(string domain, Func<TenantDbContext, IServiceProvider, Task> work)
    {
        using var scope = _api.Services.CreateScope();
        // The tenant is found in the master database by its domain, and its id is set on
        // TenantProvider before the TenantDbContext is resolved from the same scope.
        var tenant = await scope.ServiceProvider.GetRequiredService<MasterDbContext>().Tenants.SingleAsync(t => t.Domain == domain);
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantId(tenant.Id);
        var db = scope.ServiceProvider.GetRequiredService<TenantDbContext>();
        await work(db, scope.ServiceProvider);
        // Changes are saved after the work runs, so callers only add entities; in the race test
        // the work commits its own transaction first.
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// One page of 50 covers the three employees, and keying by employee id lets tests look up each
    /// line directly.
    /// </summary>
    private static async Task<Dictionary<Guid, PayrollRunLineDto>> LinesAsync(Month month) =>
        (await GetAsync<PagedResult<PayrollRunLineDto>>(month.Client, $"api/payroll/runs/{month.RunId}/lines?Page=1&PageSize=50"))
        .Items.ToDictionary(l => l.EmployeeId);

    private static Task<PayStatementDto> StatementAsync(Month month, Guid employeeId) =>
        GetAsync<PayStatementDto>(month.Client, $"api/payroll/runs/{month.RunId}/employees/{employeeId}/pay-statement");

    private static Task<PayrollRunDto> TransitionAsync(Month month, PayrollRunStatus target) =>
        PostAsync<PayrollRunDto>(month.Client, $"api/payroll/runs/{month.RunId}/transition", new { targetStatus = target });

    private static async Task<T> GetAsync<T>(HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        // The assertion message carries the URL, status code and body, so a failing call shows the
        // server's error.
        Assert.True(response.IsSuccessStatusCode, $"GET {url}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    private static async Task<T> PostAsync<T>(HttpClient client, string url, object? body)
    {
        var response = await client.PostAsJsonAsync(url, body);
        Assert.True(response.IsSuccessStatusCode, $"POST {url}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    /// <summary>
    /// Only a 400 counts as the expected failure, and the text is matched case-insensitively
    /// against the message joined with every validation error.
    /// </summary>
    private static async Task ExpectFailureAsync(Task<HttpResponseMessage> call, string messagePart)
    {
        var response = await call;
        var body = await response.Content.ReadFromJsonAsync<ErrorBody>();
        Assert.True(response.StatusCode == HttpStatusCode.BadRequest, $"{(int)response.StatusCode} {body?.Message}");
        Assert.Contains(messagePart, string.Join(" ", body!.Errors.Prepend(body.Message)), StringComparison.OrdinalIgnoreCase);
    }
}
