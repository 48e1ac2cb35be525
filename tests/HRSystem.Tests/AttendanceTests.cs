/*
 * Integration tests of shifts, attendance logs, missing-punch exceptions, timesheets and mobile
 * check-in, all through the HTTP API against a tenant created per test. SetUpAsync makes the
 * tenant, writes two employees straight into its database and signs in the administrator.
 * RecordWeekAsync puts both employees on one shift and posts three days of logs, which most tests
 * build on. The dates are computed once from the current UTC month, so every logged day falls in
 * the previous calendar month and is never in the future. Mobile tests first link the
 * administrator's user to an employee and sign in again.
 */
using System.Net;
using System.Net.Http.Json;
using HRSystem.Api.Controllers;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.DTOs.WorkShift;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Tenancy;
using HRSystem.Tests.Support;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Tests;

/// <summary>
/// A tenant's administrator sets up a shift, records two employees' attendance over three days of
/// last month (one late, one missing a check-out), reads the dashboard and summaries, detects and
/// resolves the missing punch, and takes the month's timesheets through approval to payroll; an
/// employee checks in and out on the mobile app inside an office's radius. The employees are
/// written straight into the tenant database (the employee routes are another area's).
/// </summary>
public class AttendanceTests : IClassFixture<ApiFactory>
{
    private const string AdminEmail = "admin@acme.test";
    private const string AdminPassword = "Admin#12345";
    /// <summary>
    /// Office coordinates for the geofence tests. Punches are placed by offsetting the latitude
    /// from them.
    /// </summary>
    private const double OfficeLatitude = 24.7136;
    private const double OfficeLongitude = 46.6753;

    /// <summary>
    /// The first day of the previous month in UTC. Run on 15 March, it is 1 February. In January,
    /// AddMonths(-1) gives December of the previous year.
    /// </summary>
    private static readonly DateOnly MonthStart =
        new DateOnly(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
    /// <summary>
    /// The last day of that month, such as 28 or 29 February.
    /// </summary>
    private static readonly DateOnly MonthEnd = MonthStart.AddMonths(1).AddDays(-1);
    /// <summary>
    /// The first Monday on or after MonthStart, found by adding the 0 to 6 days the modulo gives.
    /// If MonthStart is a Thursday (4), (1 − 4 + 7) % 7 = 4, giving Monday the 5th; if it is a
    /// Monday, 0 days are added. So Monday falls on day 1 to 7 and Wednesday by day 9, both inside
    /// the month.
    /// </summary>
    private static readonly DateOnly Monday =
        MonthStart.AddDays(((int)DayOfWeek.Monday - (int)MonthStart.DayOfWeek + 7) % 7);
    private static readonly DateOnly Tuesday = Monday.AddDays(1);
    private static readonly DateOnly Wednesday = Monday.AddDays(2);

    private readonly ApiFactory _api;

    public AttendanceTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Work_shift_is_created_and_assigned_from_a_date()
    {
        // The shift applies from MonthStart, so the assignment history has one open-ended entry.
        var (admin, ann, _) = await SetUpAsync("Shifts");
        var shift = await CreateShiftAsync(admin);

        var history = await Ok<List<ShiftAssignmentDto>>(await admin.PutAsJsonAsync(
            $"api/work-shifts/employees/{ann}/assignment", new AssignWorkShiftRequest(shift.Id, MonthStart)));
        var assignment = Assert.Single(history);
        Assert.Equal((shift.Id, "Day shift", MonthStart, (DateOnly?)null),
            (assignment.WorkShiftId, assignment.WorkShiftName, assignment.EffectiveFrom, assignment.EffectiveTo));

        // On Monday the effective shift reports 09:00 to 17:00 with ten minutes' grace, and Monday
        // to Friday as working days.
        var effective = await admin.GetFromJsonAsync<EffectiveShiftDto>($"api/work-shifts/employees/{ann}/effective?date={Monday:yyyy-MM-dd}");
        Assert.Equal((new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0), 10), (effective!.Bounds.StartTime, effective.Bounds.EndTime, effective.Bounds.GracePeriodMinutes));
        var workingDays = await admin.GetFromJsonAsync<List<DayOfWeek>>($"api/work-shifts/employees/{ann}/working-days?date={Monday:yyyy-MM-dd}");
        Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday }, workingDays);
        // Checked before the night shift exists, so the active list has only the day shift, with
        // one assigned employee.
        Assert.Equal(1, Assert.Single((await admin.GetFromJsonAsync<List<WorkShiftDto>>("api/work-shifts/active"))!).EmployeeCount);
        // A second shift with another name and times, 00:00 to 08:00, is also accepted.
        await Ok<WorkShiftDto>(await admin.PostAsJsonAsync("api/work-shifts",
            ShiftBody() with { Name = "Night shift", StartTime = TimeSpan.Zero, EndTime = new TimeSpan(8, 0, 0) }));
    }

    [Fact]
    public async Task Shift_assignment_and_deletion_refuse_what_would_break_the_history()
    {
        var (admin, ann, _) = await SetUpAsync("ShiftRules");
        var shift = await CreateShiftAsync(admin);
        await Ok<List<ShiftAssignmentDto>>(await admin.PutAsJsonAsync(
            $"api/work-shifts/employees/{ann}/assignment", new AssignWorkShiftRequest(shift.Id, MonthStart)));

        // A start date before the current assignment's start is refused with 400, and an unknown
        // shift id with 404.
        var backdated = await admin.PutAsJsonAsync($"api/work-shifts/employees/{ann}/assignment",
            new AssignWorkShiftRequest(shift.Id, MonthStart.AddDays(-1)));
        Assert.Equal(HttpStatusCode.BadRequest, backdated.StatusCode);
        var unknown = await admin.PutAsJsonAsync($"api/work-shifts/employees/{ann}/assignment",
            new AssignWorkShiftRequest(Guid.NewGuid()));
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);

        var inUse = await admin.DeleteAsync($"api/work-shifts/{shift.Id}");
        Assert.Equal("Cannot delete shift with assigned employees. Please reassign them first.", (await Error(inUse)).Message);

        // Assigning no shift from MonthEnd closes the open assignment on the day before, MonthEnd
        // − 1, without adding an entry. With no one assigned any more, the shift can now be
        // deleted, which was refused just before.
        var cleared = await Ok<List<ShiftAssignmentDto>>(await admin.PutAsJsonAsync(
            $"api/work-shifts/employees/{ann}/assignment", new AssignWorkShiftRequest(null, MonthEnd)));
        Assert.Equal(MonthEnd.AddDays(-1), Assert.Single(cleared).EffectiveTo);
        Assert.True(await Ok<bool>(await admin.DeleteAsync($"api/work-shifts/{shift.Id}")));
    }

    [Fact]
    public async Task Logs_of_two_employees_show_on_the_dashboard_and_in_the_summary_with_lateness_against_the_shift()
    {
        var (admin, ann, bob) = await SetUpAsync("Logs");
        // RecordWeekAsync gives three days of logs for both employees, and Ann is late only on
        // Wednesday.
        await RecordWeekAsync(admin, ann, bob);

        var dashboard = await admin.GetFromJsonAsync<AttendanceDashboardDto>($"api/attendance/dashboard?date={Wednesday:yyyy-MM-dd}");
        // On Wednesday both employees checked in, giving 2 present and none absent. Only Ann's
        // 09:40 check-in counts as late.
        Assert.Equal((2, 2, 1, 0), (dashboard!.TotalEmployees, dashboard.PresentToday, dashboard.LateToday, dashboard.AbsentToday));
        Assert.Equal(2, dashboard.WeeklyOverview.Single(d => d.Date == Monday).PresentCount);

        var summary = await admin.GetFromJsonAsync<EmployeeAttendanceSummaryDto>(
            $"api/attendance/employees/{ann}/summary?from={Monday:yyyy-MM-dd}&to={Wednesday:yyyy-MM-dd}");
        // Ann's Monday to Wednesday gives three present days, one of them late.
        Assert.Equal((3m, 1, 0m), (summary!.PresentDays, summary.LateDays, summary.AbsentDays));

        var days = await admin.GetFromJsonAsync<List<EmployeeAttendanceDayDto>>(
            $"api/attendance/employees/{bob}/logs?from={Monday:yyyy-MM-dd}&to={Wednesday:yyyy-MM-dd}");
        Assert.Equal(new TimeSpan(9, 0, 0), days!.Single(d => d.Date == Wednesday).CheckInTime);
        Assert.Null(days.Single(d => d.Date == Wednesday).CheckOutTime);

        var logs = await admin.GetFromJsonAsync<PagedResult<AttendanceLogListDto>>(
            $"api/attendance/logs?EmployeeId={ann}&DateFrom={Monday:yyyy-MM-dd}&DateTo={Wednesday:yyyy-MM-dd}");
        // The list filters by employee and date range, giving Ann's three days.
        Assert.Equal(3, logs!.TotalCount);
        // Grace of ten minutes: 09:05 is on time, 09:40 is thirty minutes late; 17:30 is thirty minutes over.
        var tuesday = await admin.GetFromJsonAsync<AttendanceLogDto>($"api/attendance/logs/{logs.Items.Single(l => l.Date == Tuesday).Id}");
        var wednesday = await admin.GetFromJsonAsync<AttendanceLogDto>($"api/attendance/logs/{logs.Items.Single(l => l.Date == Wednesday).Id}");
        Assert.Equal((0, AttendanceStatus.Present), (tuesday!.LateMinutes, tuesday.Status));
        Assert.Equal((30, AttendanceStatus.Late, 30), (wednesday!.LateMinutes, wednesday.Status, wednesday.OvertimeMinutes));
        // The update moves the log to Thursday with a 09:05 check-in. Lateness is worked out again
        // from the new time, which is within the grace, so it is 0.
        var moved = await Ok<AttendanceLogDto>(await admin.PutAsJsonAsync($"api/attendance/logs/{wednesday.Id}", new UpdateAttendanceLogDto(
            wednesday.Id, ann, Wednesday.AddDays(1), new TimeSpan(9, 5, 0), new TimeSpan(17, 0, 0), AttendanceStatus.Present)));
        Assert.Equal(0, moved.LateMinutes);
    }

    [Fact]
    public async Task Manual_logs_refuse_bad_punches()
    {
        var (admin, ann, _) = await SetUpAsync("LogRules");
        // Opens a Monday check-in at 09:00 with no check-out, and the punches that follow are
        // judged against it.
        await Ok<AttendanceLogDto>(await admin.PostAsJsonAsync("api/attendance/logs",
            new CreateAttendanceLogDto(ann, Monday, new TimeSpan(9, 0, 0), null)));

        // A second check-in on a date that already has an open one is refused. A check-out-only
        // entry at 08:00 is refused because it comes before the open 09:00 check-in.
        var secondOpen = await admin.PostAsJsonAsync("api/attendance/logs", new CreateAttendanceLogDto(ann, Monday, new TimeSpan(13, 0, 0), null));
        Assert.StartsWith("Employee has an open check-in for this date", (await Error(secondOpen)).Message);
        var outBeforeIn = await admin.PostAsJsonAsync("api/attendance/logs", new CreateAttendanceLogDto(ann, Monday, null, new TimeSpan(8, 0, 0)));
        Assert.Equal("Check-out time must be after check-in time", (await Error(outBeforeIn)).Message);
        // A date two days after today (UTC) is refused as a future date.
        var future = await admin.PostAsJsonAsync("api/attendance/logs",
            new CreateAttendanceLogDto(ann, DateOnly.FromDateTime(DateTime.UtcNow).AddDays(2), new TimeSpan(9, 0, 0), null));
        Assert.Equal("Attendance date cannot be in the future", (await Error(future)).Message);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/attendance/logs/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task Detecting_missing_punches_finds_the_open_check_in_and_resolving_it_closes_the_exception()
    {
        var (admin, ann, bob) = await SetUpAsync("Punches");
        await RecordWeekAsync(admin, ann, bob);

        var detect = $"api/attendance/exceptions/detect-missing-punches?date={Wednesday:yyyy-MM-dd}";
        // Detection on Wednesday finds Bob's open check-in once. The second run returns 0, so an
        // exception already recorded is not raised again.
        Assert.Equal(1, await Ok<int>(await admin.PostAsync(detect, null)));
        Assert.Equal(0, await Ok<int>(await admin.PostAsync(detect, null)));

        var exceptions = await admin.GetFromJsonAsync<PagedResult<AttendanceExceptionListDto>>(
            $"api/attendance/exceptions?Status={(int)AttendanceExceptionStatus.Pending}");
        var missing = Assert.Single(exceptions!.Items);
        Assert.Equal((bob, Wednesday, AttendanceExceptionType.MissingOutPunch), (missing.EmployeeId, missing.Date, missing.ExceptionType));

        var noNotes = await admin.PostAsJsonAsync($"api/attendance/exceptions/{missing.Id}/resolve",
            new ResolveAttendanceExceptionDto(missing.Id, AttendanceExceptionStatus.Rejected, null));
        Assert.Equal(HttpStatusCode.BadRequest, noNotes.StatusCode);

        // As the client does: the missing time is added, then the exception resolved.
        await Ok<AttendanceLogDto>(await admin.PostAsJsonAsync("api/attendance/logs",
            new CreateAttendanceLogDto(bob, Wednesday, null, new TimeSpan(17, 0, 0))));
        var resolved = await Ok<AttendanceExceptionDto>(await admin.PostAsJsonAsync($"api/attendance/exceptions/{missing.Id}/resolve",
            new ResolveAttendanceExceptionDto(missing.Id, AttendanceExceptionStatus.Resolved, "Missing time added")));
        Assert.Equal(AttendanceExceptionStatus.Resolved, resolved.Status);

        var again = await admin.PostAsJsonAsync($"api/attendance/exceptions/{missing.Id}/resolve",
            new ResolveAttendanceExceptionDto(missing.Id, AttendanceExceptionStatus.Resolved, "again"));
        Assert.Equal("Only pending exceptions can be resolved", (await Error(again)).Message);
        // The month's summary still counts the one exception, of type missing out-punch, after it
        // has been resolved.
        var summary = await admin.GetFromJsonAsync<AttendanceExceptionSummaryDto>(
            $"api/attendance/exceptions/summary?from={MonthStart:yyyy-MM-dd}&to={MonthEnd:yyyy-MM-dd}");
        Assert.Equal((1, 1), (summary!.TotalExceptions, summary.MissingOutPunchCount));
    }

    [Fact]
    public async Task Timesheets_are_generated_approved_and_sent_to_payroll_only_after_approval()
    {
        var (admin, ann, bob) = await SetUpAsync("Timesheets");
        await RecordWeekAsync(admin, ann, bob);
        var period = $"periodStart={MonthStart:yyyy-MM-dd}&periodEnd={MonthEnd:yyyy-MM-dd}";
        // Bob's missing check-out is detected, the time added and the exception resolved: it no longer blocks payroll.
        await admin.PostAsync($"api/attendance/exceptions/detect-missing-punches?date={Wednesday:yyyy-MM-dd}", null);
        // Only Bob's Wednesday exception exists, so the unfiltered list has a single item.
        var missing = Assert.Single((await admin.GetFromJsonAsync<PagedResult<AttendanceExceptionListDto>>("api/attendance/exceptions"))!.Items);
        await Ok<AttendanceLogDto>(await admin.PostAsJsonAsync("api/attendance/logs",
            new CreateAttendanceLogDto(bob, Wednesday, null, new TimeSpan(17, 0, 0))));
        await Ok<AttendanceExceptionDto>(await admin.PostAsJsonAsync($"api/attendance/exceptions/{missing.Id}/resolve",
            new ResolveAttendanceExceptionDto(missing.Id, AttendanceExceptionStatus.Resolved, "Missing time added")));

        // One draft timesheet is generated for each of the two employees.
        Assert.Equal(2, (await Ok<GenerateTimesheetsResponse>(await admin.PostAsync($"api/timesheets/generate?{period}", null))).GeneratedCount);
        var list = await admin.GetFromJsonAsync<PagedResult<TimesheetListDto>>($"api/timesheets?PeriodStart={MonthStart:yyyy-MM-dd}&PeriodEnd={MonthEnd:yyyy-MM-dd}");
        Assert.Equal(2, list!.TotalCount);

        // While both sheets are drafts, payroll is refused. The eligibility check says no, a send
        // for the period finds no approved sheets, and sending a draft by id fails with 400.
        var early = await admin.GetFromJsonAsync<SendToPayrollEligibilityDto>($"api/timesheets/send-to-payroll/eligibility?{period}");
        Assert.False(early!.CanSend);
        var refused = await admin.PostAsJsonAsync("api/timesheets/send-to-payroll", new SendToPayrollDto(MonthStart, MonthEnd));
        Assert.Equal("No approved timesheets found for this period.", (await Error(refused)).Message);
        var draftById = await admin.PostAsJsonAsync("api/timesheets/send-to-payroll",
            new SendToPayrollDto(MonthStart, MonthEnd, new List<Guid> { list.Items[0].Id }));
        Assert.Equal(HttpStatusCode.BadRequest, draftById.StatusCode);

        // The summary totals equal the sums over the listed sheets, with absent days reported as
        // missed attendance days.
        var summary = await admin.GetFromJsonAsync<TimesheetSummaryDto>($"api/timesheets/summary?{period}");
        Assert.Equal(list.Items.Sum(t => t.TotalWorkHours), summary!.TotalWorkHours);
        Assert.Equal(list.Items.Sum(t => t.AbsentDays), summary.MissedAttendanceDays);

        // Approving each sheet makes the period eligible, and both sheets are then sent.
        foreach (var item in list.Items)
            await Ok<TimesheetDto>(await admin.PutAsJsonAsync($"api/timesheets/{item.Id}/status",
                new UpdateTimesheetStatusDto(item.Id, TimesheetStatus.Approved)));
        Assert.True((await admin.GetFromJsonAsync<SendToPayrollEligibilityDto>($"api/timesheets/send-to-payroll/eligibility?{period}"))!.CanSend);
        var sent = await Ok<SendToPayrollResponse>(await admin.PostAsJsonAsync("api/timesheets/send-to-payroll", new SendToPayrollDto(MonthStart, MonthEnd)));
        Assert.Equal(2, sent.SentCount);

        var annSheet = await admin.GetFromJsonAsync<TimesheetDto>($"api/timesheets/{list.Items.Single(t => t.EmployeeId == ann).Id}");
        // Ann's sheet shows three present days and 0.5 late hours, which is her 30 late minutes on
        // Wednesday divided by 60.
        Assert.Equal((TimesheetStatus.SentToPayroll, 3m, 0.5m), (annSheet!.Status, annSheet.PresentDays, annSheet.LateHours));
        var locked = await admin.PutAsJsonAsync($"api/timesheets/{annSheet.Id}/status",
            new UpdateTimesheetStatusDto(annSheet.Id, TimesheetStatus.Rejected, "late"));
        Assert.Equal("Timesheets already sent to payroll cannot be modified", (await Error(locked)).Message);
    }

    [Fact]
    public async Task Timesheet_rules_refuse_bad_periods_and_transitions()
    {
        var (admin, ann, bob) = await SetUpAsync("SheetRules");
        await RecordWeekAsync(admin, ann, bob);

        // MonthEnd + 1 is the first day of the following month, so the period spans two months and
        // is refused.
        var acrossMonths = await admin.PostAsync(
            $"api/timesheets/generate?periodStart={MonthStart:yyyy-MM-dd}&periodEnd={MonthEnd.AddDays(1):yyyy-MM-dd}", null);
        Assert.StartsWith("Timesheet period must fall within a single calendar month", (await Error(acrossMonths)).Message);

        await Ok<GenerateTimesheetsResponse>(await admin.PostAsync(
            $"api/timesheets/generate?periodStart={MonthStart:yyyy-MM-dd}&periodEnd={MonthEnd:yyyy-MM-dd}", null));
        // Either sheet will do, since both are freshly generated drafts.
        var sheet = (await admin.GetFromJsonAsync<PagedResult<TimesheetListDto>>("api/timesheets"))!.Items[0];
        // A rejection needs a reason, and a Draft cannot jump straight to SentToPayroll.
        var noReason = await admin.PutAsJsonAsync($"api/timesheets/{sheet.Id}/status", new UpdateTimesheetStatusDto(sheet.Id, TimesheetStatus.Rejected));
        Assert.Equal("Rejection reason is required", (await Error(noReason)).Message);
        var skip = await admin.PutAsJsonAsync($"api/timesheets/{sheet.Id}/status", new UpdateTimesheetStatusDto(sheet.Id, TimesheetStatus.SentToPayroll));
        Assert.Equal("Invalid status transition from 'Draft' to 'SentToPayroll'", (await Error(skip)).Message);

        // Bob's open check-in is an undetected missing punch until detection runs; once detected it blocks payroll.
        await admin.PostAsync($"api/attendance/exceptions/detect-missing-punches?date={Wednesday:yyyy-MM-dd}", null);
        var eligibility = await admin.GetFromJsonAsync<SendToPayrollEligibilityDto>(
            $"api/timesheets/send-to-payroll/eligibility?periodStart={MonthStart:yyyy-MM-dd}&periodEnd={MonthEnd:yyyy-MM-dd}");
        Assert.Equal((false, 1), (eligibility!.CanSend, eligibility.PendingExceptionCount));
    }

    [Fact]
    public async Task Mobile_check_in_is_refused_outside_every_office_and_accepted_inside()
    {
        var (admin, ann, _) = await SetUpAsync("Mobile");
        // Before linking, the administrator's user has no employee, so the mobile routes refuse
        // it.
        var unlinked = await admin.GetAsync("api/mobile/attendance/today");
        Assert.Equal("Your account is not linked to an employee.", (await Error(unlinked)).Message);
        // From here the employee client acts as Ann, while admin keeps doing the setup. The office
        // allows a radius of 200, compared below with distances in metres.
        var employee = await LinkAdminAsync("Mobile", ann);
        await Ok<OfficeLocationDto>(await admin.PostAsJsonAsync("api/office-locations",
            new CreateOfficeLocationDto("Head Office", "King Fahd Road", OfficeLatitude, OfficeLongitude, 200)));

        var outBeforeIn = await employee.PostAsJsonAsync("api/mobile/attendance/check-out", new MobileCheckOutDto(OfficeLatitude, OfficeLongitude));
        Assert.Equal("Cannot check out before checking in. Check in first today.", (await Error(outBeforeIn)).Message);

        // 0.01° of latitude is about 1.1 km, 0.001° about 110 m.
        var far = await Ok<LocationValidationResultDto>(await employee.PostAsJsonAsync("api/mobile/attendance/validate-location",
            new ValidateLocationDto(OfficeLatitude + 0.01, OfficeLongitude)));
        // About 1,110 m exceeds the 200 radius, so validation reports outside and a check-in at
        // the same point is refused.
        Assert.False(far.IsInsideAllowedArea);
        Assert.InRange(far.DistanceMeters!.Value, 1100, 1125);
        var outside = await employee.PostAsJsonAsync("api/mobile/attendance/check-in", new MobileCheckInDto(OfficeLatitude + 0.01, OfficeLongitude));
        Assert.StartsWith("You are outside the allowed office area: Head Office is", (await Error(outside)).Message);

        // About 110 m is inside the radius, so the check-in is accepted, named after the office
        // and verified by GPS.
        var checkIn = await Ok<MobileCheckInResultDto>(await employee.PostAsJsonAsync("api/mobile/attendance/check-in",
            new MobileCheckInDto(OfficeLatitude + 0.001, OfficeLongitude, DeviceInfo: "Pixel 8")));
        Assert.Equal(("Head Office", "GPS"), (checkIn.LocationName, checkIn.VerifiedBy));
        // Only one check-in is allowed per day, so a second one is refused even at the office
        // itself.
        var twice = await employee.PostAsJsonAsync("api/mobile/attendance/check-in", new MobileCheckInDto(OfficeLatitude, OfficeLongitude));
        Assert.StartsWith("You have already checked in today", (await Error(twice)).Message);

        // After the check-in, the day shows CheckedIn and allows a check-out but no further
        // check-in, along with the office's name and address.
        var today = await employee.GetFromJsonAsync<MobileTodayAttendanceDto>("api/mobile/attendance/today");
        Assert.Equal((MobileAttendancePunchStatus.CheckedIn, false, true, "Head Office", "King Fahd Road"),
            (today!.PunchStatus, today.CanCheckIn, today.CanCheckOut, today.LocationName, today.LocationAddress));

        // Waits over a second so the check-out time comes later than the check-in, as the log
        // rules require.
        await Task.Delay(1100);
        var checkOut = await Ok<MobileCheckOutResultDto>(await employee.PostAsJsonAsync("api/mobile/attendance/check-out",
            new MobileCheckOutDto(OfficeLatitude, OfficeLongitude)));
        // The check-out closes the same log that the check-in opened.
        Assert.Equal((checkIn.AttendanceLogId, "Head Office"), (checkOut.AttendanceLogId, checkOut.LocationName));

        var log = await admin.GetFromJsonAsync<AttendanceLogDto>($"api/attendance/logs/{checkIn.AttendanceLogId}");
        // Read back through the admin routes, the log is marked as from the mobile app and holds
        // both punch times the mobile calls returned.
        Assert.Equal((AttendanceLogSource.MOBILE_APP, checkIn.CheckInTime, checkOut.CheckOutTime), (log!.Source, log.CheckInTime, log.CheckOutTime));
    }

    [Fact]
    public async Task Mobile_screens_read_the_employees_own_punches()
    {
        var (admin, ann, _) = await SetUpAsync("MobileScreens");
        var employee = await LinkAdminAsync("MobileScreens", ann);
        var shift = await CreateShiftAsync(admin);
        await Ok<List<ShiftAssignmentDto>>(await admin.PutAsJsonAsync(
            $"api/work-shifts/employees/{ann}/assignment", new AssignWorkShiftRequest(shift.Id, MonthStart)));
        await Ok<OfficeLocationDto>(await admin.PostAsJsonAsync("api/office-locations",
            new CreateOfficeLocationDto("Head Office", "King Fahd Road", OfficeLatitude, OfficeLongitude, 200)));
        // A nine-to-five Monday log entered by the administrator, which the mobile screens read
        // below.
        await Ok<AttendanceLogDto>(await admin.PostAsJsonAsync("api/attendance/logs",
            new CreateAttendanceLogDto(ann, Monday, new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0))));

        // Without the geofence requirement a punch far away is taken, unverified, under its label.
        var remote = await Ok<MobileCheckInResultDto>(await employee.PostAsJsonAsync("api/mobile/attendance/check-in",
            new MobileCheckInDto(OfficeLatitude + 1, OfficeLongitude, "Client site", RequireInsideGeofence: false)));
        Assert.Equal(("Client site", (string?)null), (remote.LocationName, remote.VerifiedBy));

        var history = await employee.GetFromJsonAsync<PagedResult<MobileAttendanceHistoryItemDto>>(
            $"api/mobile/attendance/history?From={Monday:yyyy-MM-dd}&To={DateTime.UtcNow:yyyy-MM-dd}");
        // History runs newest first: today's remote punch, then Monday. The administrator-entered
        // Monday log is labelled Recorded by HR.
        Assert.Equal(new[] { remote.Date, Monday }, history!.Items.Select(i => i.Date));
        Assert.Equal(("Client site", "Recorded by HR"), (history.Items[0].LocationLabel, history.Items[1].LocationLabel));

        // For Monday, the 09:00 and 17:00 punches give 7.0 total hours, one hour less than the
        // span between them, and On Time as the status name.
        var day = await employee.GetFromJsonAsync<MobileDayDetailsDto>($"api/mobile/attendance/day?date={Monday:yyyy-MM-dd}");
        Assert.Equal((7.0, "On Time"), (day!.Summary.TotalHours, day.StatusName));
        // Check-in and shift start share 09:00, as do check-out and shift end, and in each pair
        // the punch comes first.
        Assert.Equal(new[]
            {
                MobileAttendanceTimelineEventType.CheckIn, MobileAttendanceTimelineEventType.ShiftStart,
                MobileAttendanceTimelineEventType.CheckOut, MobileAttendanceTimelineEventType.ShiftEnd
            },
            day.Events.Select(e => e.EventType));

        // The calendar marks Monday as Present, and the monthly summary's present days equal the
        // calendar's.
        var calendar = await employee.GetFromJsonAsync<MobileAttendanceCalendarDto>(
            $"api/mobile/attendance/calendar?year={Monday.Year}&month={Monday.Month}");
        Assert.Equal(AttendanceStatus.Present, calendar!.Days.Single(d => d.Date == Monday).Status);
        var monthly = await employee.GetFromJsonAsync<MobileMonthlySummaryDto>(
            $"api/mobile/attendance/monthly-summary?year={Monday.Year}&month={Monday.Month}");
        Assert.Equal(calendar.Summary.PresentDays, monthly!.PresentDays);
        // Month 13 is out of range and gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await employee.GetAsync("api/mobile/attendance/calendar?month=13")).StatusCode);

        // The dashboard's profile name joins the employee's first and last names. Its punch status
        // reflects today's remote check-in.
        var dashboard = await employee.GetFromJsonAsync<MobileHomeDashboardDto>("api/mobile/attendance/dashboard");
        Assert.Equal(("Ann Tester", MobileAttendancePunchStatus.CheckedIn), (dashboard!.Profile.FullName, dashboard.TodayAttendance.PunchStatus));
    }

    [Fact]
    public async Task Plans_without_the_module_are_refused()
    {
        // A Growth-plan tenant: the timesheet module is refused with 403 and ModuleNotAllowed,
        // while shifts and office locations stay open.
        var domain = await _api.CreateTenantAsync("Growth", AdminEmail, AdminPassword, SubscriptionPlan.Growth);
        var admin = await _api.TenantClientAsync(domain, AdminEmail, AdminPassword);

        var timesheets = await admin.GetAsync("api/timesheets");
        Assert.Equal((HttpStatusCode.Forbidden, "ModuleNotAllowed"), (timesheets.StatusCode, (await Error(timesheets)).ErrorCode));
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/work-shifts")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/office-locations/active")).StatusCode);
    }

    /// <summary>
    /// The shift these tests expect: 09:00 to 17:00 with ten minutes' grace, Monday to Friday. Each
    /// call returns a fresh body, so a test can vary it with a with expression.
    /// </summary>
    private static CreateWorkShiftDto ShiftBody() => new("Day shift", "Office hours", new TimeSpan(9, 0, 0),
        new TimeSpan(17, 0, 0), TimeSpan.FromHours(1), null, 10, null, 62);

    private static async Task<WorkShiftDto> CreateShiftAsync(HttpClient admin) =>
        await Ok<WorkShiftDto>(await admin.PostAsJsonAsync("api/work-shifts", ShiftBody()));

    /// <summary>
    /// Both on the day shift from the start of last month. Ann: on time, within the grace, 40
    /// minutes late (and 30 over); Bob: early, on time, and a check-in with no check-out.
    /// </summary>
    private static async Task RecordWeekAsync(HttpClient admin, Guid ann, Guid bob)
    {
        // Each call creates its own shift and assigns both employees to it from MonthStart, so
        // every logged day falls under it.
        var shift = await CreateShiftAsync(admin);
        foreach (var employee in new[] { ann, bob })
            await Ok<List<ShiftAssignmentDto>>(await admin.PutAsJsonAsync(
                $"api/work-shifts/employees/{employee}/assignment", new AssignWorkShiftRequest(shift.Id, MonthStart)));

        // Ann's Wednesday check-in is 40 minutes after 09:00 but counts as 30 late minutes once
        // the grace is taken off. Bob's Wednesday entry has no check-out and is the one missing
        // punch the tests detect.
        var logs = new[]
        {
            new CreateAttendanceLogDto(ann, Monday, new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0)),
            new CreateAttendanceLogDto(ann, Tuesday, new TimeSpan(9, 5, 0), new TimeSpan(17, 0, 0)),
            new CreateAttendanceLogDto(ann, Wednesday, new TimeSpan(9, 40, 0), new TimeSpan(17, 30, 0)),
            new CreateAttendanceLogDto(bob, Monday, new TimeSpan(8, 55, 0), new TimeSpan(17, 5, 0)),
            new CreateAttendanceLogDto(bob, Tuesday, new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0)),
            new CreateAttendanceLogDto(bob, Wednesday, new TimeSpan(9, 0, 0), null),
        };
        foreach (var log in logs)
            await Ok<AttendanceLogDto>(await admin.PostAsJsonAsync("api/attendance/logs", log));
    }

    /// <summary>A tenant with two employees, Ann and Bob, and its administrator's client.</summary>
    private async Task<(HttpClient Admin, Guid Ann, Guid Bob)> SetUpAsync(string name)
    {
        // The tenant is created through the API, and its administrator signs in only after the
        // employees are saved.
        var domain = await _api.CreateTenantAsync(name, AdminEmail, AdminPassword);
        // The employees are written straight to the tenant database, which works only if
        // TenantDatabase opens the database this tenant uses.
        await using var db = TenantDatabase(name);
        var ann = NewEmployee("Ann", "E-001");
        var bob = NewEmployee("Bob", "E-002");
        db.AddRange(ann, bob);
        await db.SaveChangesAsync();
        return (await _api.TenantClientAsync(domain, AdminEmail, AdminPassword), ann.Id, bob.Id);
    }

    /// <summary>Links the administrator's account to the employee and signs in again.</summary>
    private async Task<HttpClient> LinkAdminAsync(string name, Guid employeeId)
    {
        await using (var db = TenantDatabase(name))
        {
            var user = await db.Set<User>().SingleAsync(u => u.Email == AdminEmail);
            user.EmployeeId = employeeId;
            await db.SaveChangesAsync();
        }
        // The tenant's domain is rebuilt from the test name as the lowercased unique name plus
        // .test, which must match the domain CreateTenantAsync returned. A new sign-in happens
        // after the link is saved.
        return await _api.TenantClientAsync(_api.Unique(name).ToLowerInvariant() + ".test", AdminEmail, AdminPassword);
    }

    /// <summary>
    /// Opens a context outside the API's dependency injection, on a database named hrsystem_test_
    /// followed by the lowercased unique name. Each call makes a new context, which the caller
    /// disposes.
    /// </summary>
    private HRSystem.Infrastructure.Persistence.TenantDbContext TenantDatabase(string name) => TenantProvider.CreateContext(
        $"Host=127.0.0.1;Port=5432;Username=hrsystem;Password=hrsystem;Database=hrsystem_test_{_api.Unique(name).ToLowerInvariant()}");

    /// <summary>
    /// Active full-time employees hired years before the tested month, with an email built from the
    /// lowercased first name.
    /// </summary>
    private static Employee NewEmployee(string firstName, string code) => new()
    {
        EmployeeCode = code,
        FirstName = firstName,
        LastName = "Tester",
        Email = $"{firstName.ToLowerInvariant()}@acme.test",
        EmploymentStatus = EmploymentStatus.Active,
        EmploymentType = EmploymentType.FullTime,
        HireDate = new DateOnly(2020, 1, 1),
        Salary = 5000,
    };

    private static async Task<T> Ok<T>(HttpResponseMessage response)
    {
        // On failure, the assertion message carries the status code and the response body.
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {await response.Content.ReadAsStringAsync()}");
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    private static async Task<ErrorBody> Error(HttpResponseMessage response)
    {
        // Asserts that the call failed, then reads the error body. If the call succeeded, the body
        // text becomes the assertion message.
        Assert.False(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return (await response.Content.ReadFromJsonAsync<ErrorBody>())!;
    }

    /// <summary>
    /// The shape the API writes for errors: the message, the list of errors and an optional
    /// errorCode.
    /// </summary>
    private record ErrorBody(string Message, List<string> Errors, string? ErrorCode);
}
