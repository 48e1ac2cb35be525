/*
 * Tests the organisation and employee endpoints over HTTP, each test on its own tenant made by
 * TenantAsync, which can also set the subscription plan and an employee cap. Departments and
 * positions are made through CreateDepartmentAsync and CreatePositionAsync. Employees are made
 * through PostEmployeeAsync, which builds a lower-case address from the two names and fixes hire
 * date, status and type. CreateEmployeeAsync wraps it, fails with the server's body as the message
 * and returns the created employee. Tests then read back lists, searches, dashboard counts and
 * profiles, and check refusals by status and message through ErrorAsync.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using HRSystem.Api.Controllers;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// Departments, positions and employees are made, listed, searched and terminated as the client
/// does it; the plan's employee cap, the dashboard's counts, an invited employee's own profile, and
/// the refusals the client relies on (empty fields, duplicates, blocked deletions, unknown ids).
/// </summary>
public class EmployeesTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// Admin password for every tenant made here; the invite test signs its employee in with a
    /// mailed password instead.
    /// </summary>
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public EmployeesTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Departments_and_positions_are_created()
    {
        // Only the client is needed here; the domain matters only where a second user signs in.
        var (client, _) = await TenantAsync("Org");

        var sales = await CreateDepartmentAsync(client, "Sales", "SAL");
        var support = await CreateDepartmentAsync(client, "Support", "SUP");
        var departments = await client.GetFromJsonAsync<List<DepartmentDto>>("api/departments");
        // Names are compared in sorted order, since list order isn't part of the check.
        Assert.Equal(["Sales", "Support"], departments!.Select(d => d.Name).Order());

        // The client's employee form sends a new position without a code; the server makes one.
        var created = await client.PostAsJsonAsync("api/positions",
            new CreatePositionDto("Account Manager", null!, null, sales.Id, null, null, null, null, null));
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var manager = (await created.Content.ReadFromJsonAsync<PositionDto>())!;
        // The generated code only needs to be non-blank; this test fixes no format for it.
        Assert.False(string.IsNullOrWhiteSpace(manager.Code));
        // CreatePositionAsync sends an empty code rather than null, which must also be accepted.
        var agent = await CreatePositionAsync(client, "Support Agent", support.Id);

        var inSales = await client.GetFromJsonAsync<List<PositionDto>>($"api/positions/by-department/{sales.Id}");
        // The by-department lookup returns only the positions of that department.
        Assert.Equal(manager.Id, Assert.Single(inSales!).Id);
        // The select list spans departments, so it holds both positions.
        Assert.Equal(2, (await client.GetFromJsonAsync<List<PositionSelectDto>>("api/positions/select"))!.Count);
        // next-code answers with a JSON string, and only its non-blankness is checked.
        Assert.False(string.IsNullOrWhiteSpace(await client.GetFromJsonAsync<string>("api/positions/next-code")));

        // A department's positions outlive it, without a department.
        (await client.DeleteAsync($"api/departments/{support.Id}")).EnsureSuccessStatusCode();
        Assert.Null((await client.GetFromJsonAsync<PositionDto>($"api/positions/{agent.Id}"))!.DepartmentId);
    }

    [Fact]
    public async Task Employees_are_created_filtered_searched_and_one_terminated()
    {
        var (client, _) = await TenantAsync("Staff");
        var sales = await CreateDepartmentAsync(client, "Sales", "SAL");
        var support = await CreateDepartmentAsync(client, "Support", "SUP");
        // Two employees go to Sales and one to Support, so the Sales filter below must return
        // exactly two.
        var anna = await CreateEmployeeAsync(client, "Anna", "Berg", sales.Id);
        await CreateEmployeeAsync(client, "Bruno", "Costa", sales.Id);
        await CreateEmployeeAsync(client, "Zoe", "Quill", support.Id);

        // The query as the client's EmployeeService writes it.
        var inSales = await client.GetFromJsonAsync<PagedResult<EmployeeListDto>>(
            $"api/employees?DepartmentId={sales.Id}&EmploymentStatus=0&IsActive=True&HireDateFrom=2024-01-01&Page=1&PageSize=20&SortBy=FullName&SortDescending=False");
        // The comparison is ordered, so the FullName sort matters; the filter's 0 matches the
        // Active status these employees were created with.
        Assert.Equal(["Anna Berg", "Bruno Costa"], inSales!.Items.Select(e => e.FullName));

        var nextCode = await client.GetFromJsonAsync<string>("api/employees/next-code");
        // The next code must not clash with any existing one.
        Assert.DoesNotContain(inSales.Items, e => e.EmployeeCode == nextCode);

        // Search matches on a last name.
        var found = await client.GetFromJsonAsync<List<EmployeeListDto>>("api/employees/search?term=Quill");
        Assert.Equal("Zoe Quill", Assert.Single(found!).FullName);

        // Reason is sent as an explicit null; termination needs no reason.
        var terminated = await client.PostAsJsonAsync($"api/employees/{anna.Id}/terminate",
            new { TerminationDate = new DateOnly(2025, 6, 30), Reason = (string?)null });
        Assert.Equal(HttpStatusCode.OK, terminated.StatusCode);
        Assert.Equal(EmploymentStatus.Terminated, (await terminated.Content.ReadFromJsonAsync<EmployeeDto>())!.EmploymentStatus);
        // The terminated employee drops out of the status-0 list, leaving the other two, and
        // TotalCount counts across all pages.
        var stillActive = await client.GetFromJsonAsync<PagedResult<EmployeeListDto>>("api/employees?EmploymentStatus=0&Page=1&PageSize=20");
        Assert.DoesNotContain(stillActive!.Items, e => e.Id == anna.Id);
        Assert.Equal(2, stillActive.TotalCount);
    }

    [Fact]
    public async Task Employee_is_edited_moved_given_a_status_and_deleted()
    {
        var (client, _) = await TenantAsync("Edit");
        var sales = await CreateDepartmentAsync(client, "Sales", "SAL");
        var support = await CreateDepartmentAsync(client, "Support", "SUP");
        var anna = await CreateEmployeeAsync(client, "Anna", "Berg", sales.Id);

        // The route's id counts, whatever the body says.
        var edited = await client.PutAsJsonAsync($"api/employees/{anna.Id}", new
        {
            Id = Guid.Empty, FirstName = "Anna", LastName = "Lind", anna.Email, anna.EmployeeCode, DepartmentId = sales.Id,
            EmploymentStatus = EmploymentStatus.Active, Salary = 1200m, SalaryCurrency = "EUR"
        });
        Assert.Equal("Anna Lind", (await edited.Content.ReadFromJsonAsync<EmployeeDto>())!.FullName);
        // The first salary set on an employee records one change with no old salary.
        var change = Assert.Single((await client.GetFromJsonAsync<List<CompensationChangeDto>>($"api/employees/{anna.Id}/compensation-history"))!);
        Assert.Equal((null, 1200m, "EUR"), (change.OldSalary, change.NewSalary, change.SalaryCurrency));
        // Guid.Empty as department id is taken as no department, not as an unknown id.
        var noDepartment = await client.PutAsJsonAsync($"api/employees/{anna.Id}", new
        {
            FirstName = "Anna", LastName = "Lind", anna.Email, anna.EmployeeCode, DepartmentId = Guid.Empty,
            EmploymentStatus = EmploymentStatus.Active, Salary = 1200m, SalaryCurrency = "EUR"
        });
        Assert.Equal(HttpStatusCode.OK, noDepartment.StatusCode);
        Assert.Null((await noDepartment.Content.ReadFromJsonAsync<EmployeeDto>())!.DepartmentId);

        // The department assignment route answers with a JSON boolean.
        Assert.True(await (await client.PutAsJsonAsync($"api/employees/{anna.Id}/department", new AssignEmployeeDepartmentDto(support.Id)))
            .Content.ReadFromJsonAsync<bool>());
        // The status change keeps the department just assigned, as the combined read below checks.
        var onLeave = await client.PutAsJsonAsync($"api/employees/{anna.Id}/status", new { Status = EmploymentStatus.OnLeave });
        var read = (await onLeave.Content.ReadFromJsonAsync<EmployeeDto>())!;
        Assert.Equal((EmploymentStatus.OnLeave, support.Id), (read.EmploymentStatus, read.DepartmentId));

        // After deletion a read of the employee gives 404.
        Assert.True(await (await client.DeleteAsync($"api/employees/{anna.Id}")).Content.ReadFromJsonAsync<bool>());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/employees/{anna.Id}")).StatusCode);
    }

    [Fact]
    public async Task Creating_past_the_plan_cap_is_refused_until_a_place_frees()
    {
        // A Starter plan capped at two employees.
        var (client, _) = await TenantAsync("Capped", SubscriptionPlan.Starter, 2);
        await CreateEmployeeAsync(client, "First", "One");
        var second = await CreateEmployeeAsync(client, "Second", "Two");

        // A third active employee is over the cap and refused with the EMPLOYEE_LIMIT_EXCEEDED
        // code.
        var refused = await PostEmployeeAsync(client, "Third", "Three");
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal("EMPLOYEE_LIMIT_EXCEEDED", (await refused.Content.ReadFromJsonAsync<ErrorResponse>())!.ErrorCode);

        // Only active employees count: a termination frees a place.
        (await client.PostAsJsonAsync($"api/employees/{second.Id}/terminate",
            new { TerminationDate = new DateOnly(2025, 6, 30), Reason = "Left" })).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.OK, (await PostEmployeeAsync(client, "Third", "Three")).StatusCode);
    }

    [Fact]
    public async Task Dashboard_overview_counts_what_was_made()
    {
        var (client, _) = await TenantAsync("Dash");
        var sales = await CreateDepartmentAsync(client, "Sales", "SAL");
        await CreateDepartmentAsync(client, "Support", "SUP");
        var rep = await CreatePositionAsync(client, "Sales Rep", sales.Id);
        // A position with no department still counts toward the total positions.
        await CreatePositionAsync(client, "Agent", null);
        await CreateEmployeeAsync(client, "Anna", "Berg", sales.Id, rep.Id);
        var bruno = await CreateEmployeeAsync(client, "Bruno", "Costa", sales.Id);
        // Two employees are in Sales (one terminated below) and one has no department.
        await CreateEmployeeAsync(client, "Zoe", "Quill");
        (await client.PostAsJsonAsync($"api/employees/{bruno.Id}/terminate",
            new { TerminationDate = new DateOnly(2025, 6, 30), Reason = "Left" })).EnsureSuccessStatusCode();

        // Expected: 3 total, 2 active, 1 terminated, 2 departments and 2 positions, so the
        // terminated employee still counts in the total.
        var overview = (await client.GetFromJsonAsync<DashboardOverviewDto>("api/dashboard/overview"))!;
        Assert.Equal((3, 2, 1, 2, 2), (overview.TotalEmployees, overview.ActiveEmployees, overview.TerminatedEmployees,
            overview.TotalDepartments, overview.TotalPositions));
        // Sales holds the active and the terminated employee, and its count is 2, so terminated
        // employees count per department too.
        Assert.Equal(2, overview.EmployeesByDepartment["Sales"]);
        var statistics = (await client.GetFromJsonAsync<EmployeeStatisticsDto>("api/employees/statistics"))!;
        Assert.Equal((3, 1), (statistics.TotalEmployees, statistics.TerminatedEmployees));
        // Asking for 12 months yields exactly 12 trend entries, one per requested month.
        Assert.Equal(12, (await client.GetFromJsonAsync<List<EmployeeTrendDto>>("api/dashboard/employee-trends?months=12"))!.Count);
    }

    [Fact]
    public async Task Empty_required_field_is_refused_with_its_message()
    {
        var (client, _) = await TenantAsync("Empty");

        // An empty first name is refused with 400 and a field-specific message.
        var employee = await PostEmployeeAsync(client, "", "Nobody");
        Assert.Equal(HttpStatusCode.BadRequest, employee.StatusCode);
        Assert.Equal("First name is required", (await employee.Content.ReadFromJsonAsync<ErrorResponse>())!.Message);

        // A whitespace-only name counts as empty.
        var department = await client.PostAsJsonAsync("api/departments", new CreateDepartmentDto("  ", "X", null, null, null, 0, null));
        Assert.Equal("Department name is required", (await department.Content.ReadFromJsonAsync<ErrorResponse>())!.Message);
    }

    [Fact]
    public async Task Finalized_employee_is_invited_signs_in_and_reads_only_their_own_profile()
    {
        var (client, domain) = await TenantAsync("Invite");
        var anna = await CreateEmployeeAsync(client, "Anna", "Berg");

        // The mail count is taken before finalizing so only messages from this call are searched,
        // since the fixture's mail store is shared by the whole class.
        var before = _api.Mail.Messages.Count;
        // Finalize is called with both flags true, which sends the invite mail this test reads.
        var finalized = await client.PostAsJsonAsync($"api/employees/{anna.Id}/finalize", new FinalizeEmployeeDto(true, true));
        Assert.True(await finalized.Content.ReadFromJsonAsync<bool>());
        var mail = Assert.Single(_api.Mail.Messages.Skip(before), m => m.Contains(anna.Email));
        // The body comes quoted-printable.
        var body = Regex.Replace(mail, @"=\r?\n", "").Replace("=0A", "\n");
        // The temporary password is the run of non-space characters after the label.
        var password = Regex.Match(body, @"Temporary password: (\S+)").Groups[1].Value;

        // The employee signs in with the mailed password on the same tenant domain.
        var own = await _api.TenantClientAsync(domain, anna.Email, password);
        var profile = (await own.GetFromJsonAsync<MyProfileResponseDto>("api/me/profile"))!;
        Assert.True(profile.IsEmployeeProfile);
        Assert.Equal((anna.Id, anna.Email), (profile.Employee!.Id, profile.Account.Email));
        Assert.Contains("Employee", profile.Account.Roles);

        var updated = await own.PutAsJsonAsync("api/me/profile",
            new UpdateMyProfileDto("+15550100", "+15550101", "anna@home.test", "1 Main St", "Town", null, null, null, null, null, null));
        // The employee's own update lands on the employee record, not only on the account.
        Assert.Equal("+15550100", (await updated.Content.ReadFromJsonAsync<MyProfileResponseDto>())!.Employee!.PhoneNumber);

        // Self-service routes only: the staff list and company upkeep stay closed to an ordinary employee.
        Assert.Equal(HttpStatusCode.Forbidden, (await own.GetAsync("api/employees?Page=1&PageSize=20")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await own.PostAsync("api/company/setup/complete", null)).StatusCode);
        // Reading setup status stays open to an employee even though completing setup does not.
        Assert.Equal(HttpStatusCode.OK, (await own.GetAsync("api/company/setup/status")).StatusCode);
    }

    [Fact]
    public async Task Duplicates_blocked_deletions_and_unknown_ids_are_refused()
    {
        var (client, _) = await TenantAsync("Refuse");
        var sales = await CreateDepartmentAsync(client, "Sales", "SAL");
        // A child department under Sales is what blocks the deletion of Sales below.
        var child = await client.PostAsJsonAsync("api/departments", new CreateDepartmentDto("Inside Sales", "ISL", null, sales.Id, null, 0, null));
        child.EnsureSuccessStatusCode();
        var rep = await CreatePositionAsync(client, "Sales Rep", sales.Id);
        // A manager in a position with one direct report, so each of the three deletion refusals
        // below has a cause.
        var boss = await CreateEmployeeAsync(client, "Anna", "Berg", sales.Id, rep.Id, jobLevel: "Manager");
        await CreateEmployeeAsync(client, "Bruno", "Costa", sales.Id, managerId: boss.Id);

        // E-mail addresses compare without regard to case.
        var duplicate = await client.PostAsJsonAsync("api/employees", new { firstName = "A", lastName = "B", email = boss.Email.ToUpperInvariant() });
        // Only part of the message is matched, so the wording around it can change.
        Assert.Contains("already exists", await ErrorAsync(duplicate, HttpStatusCode.BadRequest));

        // Each blocked deletion is 400 with a message naming its reason.
        Assert.Contains("child departments", await ErrorAsync(await client.DeleteAsync($"api/departments/{sales.Id}"), HttpStatusCode.BadRequest));
        Assert.Contains("assigned employees", await ErrorAsync(await client.DeleteAsync($"api/positions/{rep.Id}"), HttpStatusCode.BadRequest));
        Assert.Contains("direct reports", await ErrorAsync(await client.DeleteAsync($"api/employees/{boss.Id}"), HttpStatusCode.BadRequest));
        // The manager whose deletion was blocked still lists the one report.
        Assert.Equal("Bruno Costa", Assert.Single((await client.GetFromJsonAsync<List<EmployeeListDto>>($"api/employees/{boss.Id}/direct-reports"))!).FullName);

        var unknown = Guid.NewGuid();
        // Unknown ids give 404 with an error body; the message itself isn't checked.
        await ErrorAsync(await client.GetAsync($"api/employees/{unknown}"), HttpStatusCode.NotFound);
        await ErrorAsync(await client.GetAsync($"api/departments/{unknown}"), HttpStatusCode.NotFound);
        await ErrorAsync(await client.PutAsJsonAsync($"api/employees/{unknown}/status", new { Status = EmploymentStatus.OnLeave }), HttpStatusCode.NotFound);
    }

    /// <summary>
    /// Defaults to Enterprise with no cap; the cap test passes Starter and 2.
    /// </summary>
    private async Task<(HttpClient Client, string Domain)> TenantAsync(string name, SubscriptionPlan plan = SubscriptionPlan.Enterprise, int? maxEmployees = null)
    {
        // The admin address comes from the tenant name, so each test's tenant gets its own admin.
        var email = $"admin@{name.ToLowerInvariant()}.test";
        var domain = await _api.CreateTenantAsync(name, email, AdminPassword, plan, maxEmployees);
        return (await _api.TenantClientAsync(domain, email, AdminPassword), domain);
    }

    private static async Task<DepartmentDto> CreateDepartmentAsync(HttpClient client, string name, string code)
    {
        var response = await client.PostAsJsonAsync("api/departments", new CreateDepartmentDto(name, code, null, null, null, 0, null));
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<DepartmentDto>())!;
    }

    private static async Task<PositionDto> CreatePositionAsync(HttpClient client, string title, Guid? departmentId)
    {
        // The code is sent as an empty string, and the server then generates one, as the positions
        // test checks for a null code.
        var response = await client.PostAsJsonAsync("api/positions", new CreatePositionDto(title, "", null, departmentId, null, null, null, null, null));
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<PositionDto>())!;
    }

    /// <summary>
    /// Returns the raw response so callers can check refusals; the address is built from the two
    /// names and lower-cased, so the same names always give the same address.
    /// </summary>
    private static Task<HttpResponseMessage> PostEmployeeAsync(HttpClient client, string first, string last,
        Guid? departmentId = null, Guid? positionId = null, Guid? managerId = null, string? jobLevel = null) =>
        client.PostAsJsonAsync("api/employees", new
        {
            FirstName = first, LastName = last, Email = $"{first}.{last}@staff.test".ToLowerInvariant(),
            DepartmentId = departmentId, PositionId = positionId, ManagerId = managerId, JobLevel = jobLevel, HireDate = new DateOnly(2024, 3, 1),
            EmploymentStatus = EmploymentStatus.Active, EmploymentType = EmploymentType.FullTime
        });

    private static async Task<EmployeeDto> CreateEmployeeAsync(HttpClient client, string first, string last,
        Guid? departmentId = null, Guid? positionId = null, Guid? managerId = null, string? jobLevel = null)
    {
        var response = await PostEmployeeAsync(client, first, last, departmentId, positionId, managerId, jobLevel);
        // The server's body becomes the assertion message when the create doesn't succeed.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return (await response.Content.ReadFromJsonAsync<EmployeeDto>())!;
    }

    private static async Task<string> ErrorAsync(HttpResponseMessage response, HttpStatusCode status)
    {
        // The status is checked first, then the error message is returned from the body.
        Assert.Equal(status, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ErrorResponse>())!.Message;
    }
}
