/*
 * Drives the events and holidays endpoints as a tenant admin, each test on its own tenant so
 * listings hold only what that test created. Dates fall in 2031 so they lie in the future, except
 * one holiday placed in 2020 to test the past-date rule. A validation failure is read as a 400
 * whose ErrorResponse message is compared with the expected text.
 */
using System.Net;
using System.Net.Http.Json;
using HRSystem.Api.Controllers;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// Events and holidays are created and read back by date range (and holidays by year), the event
/// carrying its creator from the token. Reversed event dates, a second holiday on a date and
/// deleting a past holiday are refused.
/// </summary>
public class CalendarTests : IClassFixture<ApiFactory>
{
    private const string AdminEmail = "admin@calendar.test";
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public CalendarTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Event_is_created_and_read_back_by_date_range()
    {
        var client = await ClientAsync("Events");
        // UTC kind, so the value compares equal to the start date read back.
        var march = new DateTime(2031, 3, 10, 9, 0, 0, DateTimeKind.Utc);
        var created = await client.PostAsJsonAsync("api/Events", Event("Town hall", march, march.AddHours(2)));
        created.EnsureSuccessStatusCode();
        // One month later, so it falls outside the March range and must be left out of it.
        await client.PostAsJsonAsync("api/Events", Event("April offsite", march.AddMonths(1), march.AddMonths(1).AddHours(3)));

        var listed = await client.GetFromJsonAsync<List<EventListDto>>(
            $"api/Events/range?startDate={Iso(new DateTime(2031, 3, 1, 0, 0, 0, DateTimeKind.Utc))}&endDate={Iso(new DateTime(2031, 3, 31, 23, 59, 59, DateTimeKind.Utc))}");
        var found = Assert.Single(listed!);
        Assert.Equal(("Town hall", march), (found.Title, found.StartDate));

        var ev = await client.GetFromJsonAsync<EventDto>($"api/Events/{found.Id}");
        var session = await client.GetFromJsonAsync<CurrentSessionDto>("api/auth/session");
        // The creator is taken from the signed-in user and must match the id the session endpoint
        // reports.
        Assert.Equal(session!.User.Id, ev!.CreatedByUserId);
    }

    [Fact]
    public async Task Holiday_is_created_and_read_back_by_date_range_and_year()
    {
        var client = await ClientAsync("Holidays");
        (await client.PostAsJsonAsync("/api/holidays", Holiday("Spring day", new DateOnly(2031, 3, 21)))).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("/api/holidays", Holiday("Summer day", new DateOnly(2031, 7, 1)))).EnsureSuccessStatusCode();

        var march = await client.GetFromJsonAsync<List<HolidayDto>>("api/holidays/range?startDate=2031-03-01&endDate=2031-03-31");
        // The March range holds only the 21 March holiday, because 1 July lies outside it.
        Assert.Equal(("Spring day", new DateOnly(2031, 3, 21)), (Assert.Single(march!).Name, march![0].Date));

        var year = await client.GetFromJsonAsync<List<HolidayDto>>("api/holidays?year=2031");
        // Sorted by name, since the order of the year listing is not part of the check.
        Assert.Equal(new[] { "Spring day", "Summer day" }, year!.Select(h => h.Name).OrderBy(n => n));
    }

    [Fact]
    public async Task Reversed_event_dates_duplicate_holiday_dates_and_past_holiday_deletes_are_refused()
    {
        var client = await ClientAsync("CalendarRules");
        var start = new DateTime(2031, 5, 5, 10, 0, 0, DateTimeKind.Utc);

        // The end is one hour before the start.
        var reversed = await client.PostAsJsonAsync("api/Events", Event("Backwards", start, start.AddHours(-1)));
        Assert.Equal("End date must be after start date", await ErrorAsync(reversed));

        (await client.PostAsJsonAsync("api/holidays", Holiday("First", new DateOnly(2031, 5, 1)))).EnsureSuccessStatusCode();
        // Same date as "First", so it must be refused even though its name differs.
        var duplicate = await client.PostAsJsonAsync("api/holidays", Holiday("Second", new DateOnly(2031, 5, 1)));
        Assert.StartsWith("A holiday already exists on", await ErrorAsync(duplicate));

        // Creating a past holiday succeeds; only deleting it is refused.
        var past = await (await client.PostAsJsonAsync("api/holidays", Holiday("Long ago", new DateOnly(2020, 1, 1))))
            .Content.ReadFromJsonAsync<HolidayDto>();
        Assert.Equal("Cannot delete holidays that have already passed", await ErrorAsync(await client.DeleteAsync($"api/holidays/{past!.Id}")));
    }

    /// <summary>
    /// Creates a tenant and returns a client signed in as its admin.
    /// </summary>
    private async Task<HttpClient> ClientAsync(string tenant) =>
        await _api.TenantClientAsync(await _api.CreateTenantAsync(tenant, AdminEmail, AdminPassword), AdminEmail, AdminPassword);

    private static CreateEventDto Event(string title, DateTime start, DateTime end) =>
        new(title, null, start, end, "Main hall", EventType.CompanyMeeting, false, false, null, null, null);

    private static CreateHolidayDto Holiday(string name, DateOnly date) => new(name, null, date, HolidayType.Public, false, true);

    /// <summary>
    /// Round-trip format, escaped so that characters such as colons travel inside a single query
    /// value.
    /// </summary>
    private static string Iso(DateTime value) => Uri.EscapeDataString(value.ToString("O"));

    /// <summary>
    /// Fails the test unless the response is a 400, then returns its error message for comparison.
    /// </summary>
    private static async Task<string> ErrorAsync(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ErrorResponse>())!.Message;
    }
}
