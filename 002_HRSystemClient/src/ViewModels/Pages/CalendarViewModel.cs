/*
 * Runs a month calendar page. It fetches the selected month's events, optionally filtered by
 * department, and that month's holidays, then adds any holidays not already present as events.
 * From that one merged list it rebuilds the date groups, the per-type summary, the statistics
 * cards, the KPI counters and a Sunday-to-Saturday grid. Month and department changes, incoming
 * EventsChangedMessage broadcasts and the refresh and delete commands all funnel into
 * LoadEventsAsync, and a version counter lets only the newest load publish its results. Creating
 * and editing are handed off by sending OpenCreateEventDrawerMessage, while deleting goes through
 * a two-step confirm state. Categories and colours come from keyword and type rules in
 * ClassifyEvent and IsHolidayEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>
/// ViewModel for the Calendar page. Loads events from the server via <see cref="IEventService"/>,
/// groups them by date, and exposes state for the CRUD drawer and event detail modal.
/// Reloads when an <see cref="EventsChangedMessage"/> arrives through <see cref="WeakReferenceMessenger"/>.
/// </summary>
public partial class CalendarViewModel : ObservableObject, IRefreshable
{
    private readonly IEventService _eventService;
    private readonly IHolidayService _holidayService;
    private readonly IDepartmentService _departmentService;
    private readonly INotificationService _notifications;
    /// <summary>
    /// While true, OnSelectedDepartmentChanged returns without reloading, so rebuilding the
    /// department list or relabelling its first entry does not start event loads.
    /// </summary>
    private bool _suppressDepartmentReload;
    /// <summary>
    /// Incremented at the start of every LoadEventsAsync call; a load publishes results only if its
    /// captured value still equals this field when its awaits finish.
    /// </summary>
    private int _loadVersion;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private DateTime _selectedMonth;

    [ObservableProperty]
    private int _totalEventCount;

    [ObservableProperty]
    private EventDto? _selectedEventDetail;

    [ObservableProperty]
    private bool _isEventDetailVisible;

    [ObservableProperty]
    private bool _isDeleteConfirmVisible;

    /// <summary>
    /// Holds the event staged by DeleteEvent until ConfirmDelete or CancelDelete runs; Guid.Empty
    /// means nothing is pending.
    /// </summary>
    [ObservableProperty]
    private Guid _pendingDeleteId;

    // ── Smart summary cards ─────────────────────────────────────────────────
    [ObservableProperty]
    private string _busiestDayLabel = "—";

    [ObservableProperty]
    private int _busiestDayCount;

    [ObservableProperty]
    private int _upcomingEventsCount;

    [ObservableProperty]
    private int _pastEventsCount;

    [ObservableProperty]
    private string _mostCommonTypeName = "—";

    /// <summary>
    /// Fallback accent colour shown while no events are loaded.
    /// </summary>
    [ObservableProperty]
    private string _mostCommonTypeColor = "#6366F1";

    [ObservableProperty]
    private int _mostCommonTypeCount;

    // ── Rich calendar insights ───────────────────────────────────────────────
    [ObservableProperty]
    private int _activeDaysCount;

    [ObservableProperty]
    private int _typeVarietyCount;

    [ObservableProperty]
    private string _peakWeekLabel = "—";

    [ObservableProperty]
    private int _peakWeekCount;

    [ObservableProperty]
    private int _freeDaysCount;

    [ObservableProperty]
    private string _avgPerWeekLabel = "0";

    [ObservableProperty]
    private string _nextEventTitle = "—";

    [ObservableProperty]
    private string _nextEventDateLabel = "—";

    [ObservableProperty]
    private bool _hasNextEvent;

    [ObservableProperty]
    private int _weekendEventsCount;

    [ObservableProperty]
    private int _weekdayEventsCount;

    [ObservableProperty]
    private int _morningEventsCount;

    [ObservableProperty]
    private int _afternoonEventsCount;

    [ObservableProperty]
    private int _multiEventDaysCount;

    [ObservableProperty]
    private int _coveragePercent;

    [ObservableProperty]
    private string _quietestWeekdayLabel = "—";

    [ObservableProperty]
    private int _quietestWeekdayCount;

    // ── KPI cards ────────────────────────────────────────────────────────────
    [ObservableProperty]
    private int _eventsTodayCount;

    [ObservableProperty]
    private int _eventsThisMonthCount;

    [ObservableProperty]
    private int _holidaysThisMonthCount;

    [ObservableProperty]
    private int _onLeaveTodayCount;

    [ObservableProperty]
    private bool _hasUpcomingHoliday;

    [ObservableProperty]
    private string _upcomingHolidayTitle = "—";

    [ObservableProperty]
    private string _upcomingHolidayDateLabel = string.Empty;

    /// <summary>
    /// Spans the first to the last day of SelectedMonth, e.g. a February in a non-leap year gives
    /// "Feb 1 – Feb 28, &lt;year&gt;". It is a plain computed property, so OnSelectedMonthChanged
    /// and RefreshLocalized raise its change notification by hand.
    /// </summary>
    public string DateRangeLabel =>
        $"{SelectedMonth:MMM d} – {SelectedMonth.AddMonths(1).AddDays(-1):MMM d, yyyy}";

    /// <summary>
    /// Read from DateTime.Today on every get with no change notification, so the value updates only
    /// when the view reads it again.
    /// </summary>
    public string TodayMonth => DateTime.Today.ToString("MMM").ToUpper();
    public int TodayDay => DateTime.Today.Day;

    /// <summary>Colored breakdown of every event type in the selected month.</summary>
    public ObservableCollection<EventTypeSummary> EventSummary { get; } = [];

    /// <summary>Event category legend (name/color).</summary>
    public ObservableCollection<EventCategoryLegend> EventCategories { get; } =
    [
        new("Meetings",        "#3B82F6"),
        new("Company Events",  "#10B981"),
        new("Annual Leave",    "#F59E0B"),
        new("Sick Leave",      "#EF4444"),
        new("Birthdays",       "#EC4899"),
        new("Emergency Leave", "#8B5CF6"),
        new("Public Holiday",  PublicHolidayColor),
    ];

    /// <summary>Departments shown in the left-side filter.</summary>
    public ObservableCollection<string> Departments { get; } = [AllDepartmentsLabel];

    [ObservableProperty]
    private string _selectedDepartment = AllDepartmentsLabel;

    /// <summary>
    /// Looked up in application resources on every access, so after a language change it returns
    /// the new text; RefreshLocalized relies on this to replace Departments[0].
    /// </summary>
    private static string AllDepartmentsLabel => Res("Att_AllDepartments", "All Departments");

    /// <summary>
    /// Returns the fallback when there is no running Application, the key is missing, or the
    /// resource is not a string.
    /// </summary>
    private static string Res(string key, string fallback) =>
        System.Windows.Application.Current?.Resources[key] as string ?? fallback;
    /// <summary>
    /// Maps each department's display name to its id. The "all" label is never a key, so
    /// GetSelectedDepartmentId yields null (no filter) for it.
    /// </summary>
    private readonly Dictionary<string, Guid> _departmentIdsByName = [];

    private const string PublicHolidayColor = "#DC2626";

    public CalendarViewModel(
        IEventService eventService,
        IHolidayService holidayService,
        IDepartmentService departmentService,
        INotificationService notifications)
    {
        _eventService = eventService;
        _holidayService = holidayService;
        _departmentService = departmentService;
        _notifications = notifications;
        // Month arithmetic throughout assumes SelectedMonth is midnight on day 1. Assigning it
        // here already runs OnSelectedMonthChanged and starts a load; the explicit load at the end
        // of the constructor gets a higher version and supersedes it.
        SelectedMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        UpdateMonthLabel();

        // Reload whenever ANY page creates/updates/deletes an event.
        WeakReferenceMessenger.Default.Register<EventsChangedMessage>(this, (_, _) =>
        {
            _ = LoadEventsAsync();
        });
        LocalizationManager.LanguageChanged += (_, _) => RefreshLocalized();

        // Neither task is awaited. The department load runs alongside the first event load, and
        // its selection reset happens under suppression, so it triggers no extra reload.
        _ = LoadDepartmentsAsync();
        _ = LoadEventsAsync();
    }

    private void RefreshLocalized()
    {
        UpdateMonthLabel();
        OnPropertyChanged(nameof(DateRangeLabel));

        // Re-add the category legend so its bindings refresh
        var legend = EventCategories.ToList();
        EventCategories.Clear();
        foreach (var item in legend)
            EventCategories.Add(item);

        if (Departments.Count > 0)
        {
            // Checked before the replacement, because replacing item 0 changes the label text the
            // selection would otherwise be compared against.
            var allSelected = SelectedDepartment == Departments[0];
            // Replacing the label and the selection would otherwise each trigger
            // OnSelectedDepartmentChanged and a reload; the flag is reset in finally even if an
            // assignment throws.
            _suppressDepartmentReload = true;
            try
            {
                Departments[0] = AllDepartmentsLabel;
                if (allSelected)
                    SelectedDepartment = AllDepartmentsLabel;
            }
            finally
            {
                _suppressDepartmentReload = false;
            }
        }
    }

    /// <summary>Reload current month events (IRefreshable).</summary>
    public async Task RefreshAsync() => await LoadEventsAsync();

    private void UpdateMonthLabel()
    {
        // Formatted with the current culture, so it changes language with RefreshLocalized.
        MonthLabel = SelectedMonth.ToString("MMMM yyyy");
    }

    /// <summary>Title shown for the current month grouping (e.g., "September 2026").</summary>
    [ObservableProperty]
    private string _monthLabel = string.Empty;

    /// <summary>Grouped events by date for the current month.</summary>
    public ObservableCollection<EventGroup> EventGroups { get; } = [];

    /// <summary>Full month calendar rows (Sun–Sat) with date number + filtered events.</summary>
    public ObservableCollection<CalendarWeekRow> CalendarWeeks { get; } = [];

    /// <summary>
    /// Moving by one month from day 1 always lands on day 1, and the setter's change hook reloads
    /// the events.
    /// </summary>
    [RelayCommand]
    private void PrevMonth() => SelectedMonth = SelectedMonth.AddMonths(-1);

    [RelayCommand]
    private void NextMonth() => SelectedMonth = SelectedMonth.AddMonths(1);

    [RelayCommand]
    private async Task RefreshEvents() => await LoadEventsAsync();

    /// <summary>
    /// Sends no date and no event id, which asks whoever handles OpenCreateEventDrawerMessage to
    /// open an empty creation form.
    /// </summary>
    [RelayCommand]
    private void AddEvent()
    {
        WeakReferenceMessenger.Default.Send(
            new OpenCreateEventDrawerMessage(Date: null, EventId: null));
    }

    /// <summary>
    /// Same request as AddEvent but with a date set, so the form can start on the clicked grid day.
    /// </summary>
    [RelayCommand]
    private void AddEventOnDate(DateTime date)
    {
        WeakReferenceMessenger.Default.Send(
            new OpenCreateEventDrawerMessage(Date: date, EventId: null));
    }

    /// <summary>
    /// Fetches the full record for the modal. A null result leaves the modal closed, and exceptions
    /// propagate after the finally block clears IsLoading.
    /// </summary>
    [RelayCommand]
    private async Task ViewEvent(Guid eventId)
    {
        IsLoading = true;
        try
        {
            var detail = await _eventService.GetByIdAsync(eventId);
            if (detail is not null)
            {
                SelectedEventDetail = detail;
                IsEventDetailVisible = true;
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void CloseEventDetail()
    {
        IsEventDetailVisible = false;
        SelectedEventDetail = null;
    }

    /// <summary>
    /// Closes the detail modal first, then sends the event id so the drawer opens in edit mode for
    /// that event.
    /// </summary>
    [RelayCommand]
    private void EditEvent(Guid eventId)
    {
        CloseEventDetail();
        WeakReferenceMessenger.Default.Send(
            new OpenCreateEventDrawerMessage(Date: null, EventId: eventId));
    }

    /// <summary>
    /// Only stages the id and shows the confirmation; nothing is sent to the server until
    /// ConfirmDelete.
    /// </summary>
    [RelayCommand]
    private void DeleteEvent(Guid eventId)
    {
        PendingDeleteId = eventId;
        IsDeleteConfirmVisible = true;
    }

    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteConfirmVisible = false;
        PendingDeleteId = Guid.Empty;
    }

    [RelayCommand]
    private async Task ConfirmDelete()
    {
        // The dialog is hidden and the pending id cleared before the await, so the confirm state
        // is reset even if DeleteAsync throws. A false result reloads nothing and shows no
        // message.
        IsDeleteConfirmVisible = false;
        var id = PendingDeleteId;
        PendingDeleteId = Guid.Empty;

        IsLoading = true;
        try
        {
            var success = await _eventService.DeleteAsync(id);
            if (success)
            {
                // The modal is closed only if it shows the event just deleted, and the list is
                // reloaded before the success notice appears.
                if (SelectedEventDetail?.Id == id)
                    CloseEventDetail();
                await LoadEventsAsync();
                _notifications.ShowSuccess("Event Deleted", "The event has been deleted successfully.");
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task LoadEventsAsync()
    {
        // Example: a month change starts load 1, and a department change starts load 2 before load
        // 1 returns. When load 1 resumes, _loadVersion is 2, so it returns and leaves the
        // collections to load 2.
        var version = ++_loadVersion;
        IsLoading = true;
        try
        {
            var start = SelectedMonth;
            // The range ends on the last day of the month at 23:59, e.g. day 30 at 23:59 for a
            // 30-day month.
            var end = SelectedMonth.AddMonths(1).AddDays(-1).Date.AddHours(23).AddMinutes(59);
            // A null result from the service is treated as an empty list.
            var events = await _eventService.GetByDateRangeAsync(start, end, GetSelectedDepartmentId()) ?? [];
            // Only the date of the end bound is passed to the holiday query. Holiday failures
            // become an empty list rather than failing the load.
            var holidays = await LoadHolidaysForMonthAsync(start, end.Date);
            // A newer load started while this one awaited, so its results are dropped.
            if (version != _loadVersion)
                return;
            // Merging and every collection update happen after the version check, so a superseded
            // load never touches the bound collections.
            var displayEvents = MergeHolidaysIntoEvents(events, holidays);

            EventGroups.Clear();
            EventSummary.Clear();
            TotalEventCount = displayEvents.Count;

            // Events are grouped by their start date only, so a multi-day event appears once here,
            // unlike the grid, which can repeat it on every day it covers.
            var grouped = displayEvents
                .OrderBy(e => e.StartDate)
                .GroupBy(e => e.StartDate.Date)
                .Select(g => new EventGroup(g.Key, g.ToList()));

            foreach (var group in grouped)
                EventGroups.Add(group);

            // Colored summary per event type in the displayed list
            var typeSummary = displayEvents
                .GroupBy(e => new { Type = e.TypeName ?? "Other", Color = GetEventDisplayColor(e) })
                .Select(g => new EventTypeSummary(g.Key.Type, g.Key.Color, g.Count()))
                .OrderByDescending(s => s.Count);

            foreach (var item in typeSummary)
                EventSummary.Add(item);

            // ComputeSmartSummary reads the first row and the row count of EventSummary, so it
            // must run after EventSummary is filled above.
            ComputeSmartSummary(displayEvents);
            ComputeKpis(displayEvents);
            BuildCalendarGrid(displayEvents);
        }
        finally
        {
            // Only the newest load clears IsLoading, so an abandoned older load cannot hide the
            // spinner while the newer one is still running.
            if (version == _loadVersion)
                IsLoading = false;
        }
    }

    /// <summary>
    /// Errors are written to Trace and turned into an empty list, so the month's events still
    /// display when holidays cannot be fetched.
    /// </summary>
    private async Task<List<HolidayDto>> LoadHolidaysForMonthAsync(DateTime start, DateTime end)
    {
        try
        {
            return await _holidayService.GetByDateRangeAsync(
                DateOnly.FromDateTime(start),
                DateOnly.FromDateTime(end)) ?? [];
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.TraceError(ex.ToString());
            return [];
        }
    }

    /// <summary>Adds holidays not already present as events (by title + date).</summary>
    private static List<EventListDto> MergeHolidaysIntoEvents(
        IList<EventListDto> events,
        IList<HolidayDto> holidays)
    {
        // The key is the trimmed lowercase title plus the start date. An event classified as a
        // public holiday titled "New Year" and a holiday named " new year " on the same day share
        // a key, so the holiday is not added twice.
        var merged = events.ToList();
        var existingHolidayKeys = events
            .Where(e => ClassifyEvent(e).Category == "Public Holiday")
            .Select(e => $"{e.Title.Trim().ToLowerInvariant()}|{e.StartDate:yyyy-MM-dd}")
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var holiday in holidays)
        {
            // The holiday becomes an entry running from local midnight to the last tick of that
            // day.
            var start = holiday.Date.ToDateTime(TimeOnly.MinValue);
            var key = $"{holiday.Name.Trim().ToLowerInvariant()}|{start:yyyy-MM-dd}";
            // HashSet.Add returns false for a key already present, so the same set also drops
            // duplicate holidays within the holiday list itself.
            if (!existingHolidayKeys.Add(key))
                continue;

            // The entry uses the holiday's id and name, the Holiday type and the public-holiday
            // colour, so IsHolidayEvent and ClassifyEvent treat it as a public holiday.
            merged.Add(new EventListDto(
                holiday.Id,
                holiday.Name,
                start,
                start.AddDays(1).AddTicks(-1),
                EventType.Holiday,
                "Holiday",
                true,
                PublicHolidayColor,
                null,
                null,
                0));
        }

        return merged;
    }

    /// <summary>Compute "Smart Summary" cards from the current month's events (FE-only).</summary>
    private void ComputeSmartSummary(IList<EventListDto> events)
    {
        var daysInMonth = DateTime.DaysInMonth(SelectedMonth.Year, SelectedMonth.Month);

        // With no events, every card is reset, and the free-day count becomes the whole month,
        // e.g. 30 for a 30-day month.
        if (events is null || events.Count == 0)
        {
            BusiestDayLabel = "—";
            BusiestDayCount = 0;
            UpcomingEventsCount = 0;
            PastEventsCount = 0;
            MostCommonTypeName = "—";
            MostCommonTypeColor = "#6366F1";
            MostCommonTypeCount = 0;
            ActiveDaysCount = 0;
            TypeVarietyCount = 0;
            PeakWeekLabel = "—";
            PeakWeekCount = 0;
            FreeDaysCount = daysInMonth;
            AvgPerWeekLabel = "0";
            NextEventTitle = "—";
            NextEventDateLabel = "—";
            HasNextEvent = false;
            WeekendEventsCount = 0;
            WeekdayEventsCount = 0;
            MorningEventsCount = 0;
            AfternoonEventsCount = 0;
            MultiEventDaysCount = 0;
            CoveragePercent = 0;
            QuietestWeekdayLabel = "—";
            QuietestWeekdayCount = 0;
            return;
        }

        var today = DateTime.Today;
        // Keys are start dates, so every statistic below counts an event once, on the day it
        // starts.
        var byDay = events
            .GroupBy(e => e.StartDate.Date)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Busiest day
        var busiest = byDay
            .OrderByDescending(kv => kv.Value.Count)
            .ThenBy(kv => kv.Key)
            .First();
        BusiestDayLabel = busiest.Key.ToString("dddd, MMM d");
        BusiestDayCount = busiest.Value.Count;

        // Upcoming vs past
        UpcomingEventsCount = events.Count(e => e.StartDate.Date >= today);
        PastEventsCount = events.Count(e => e.StartDate.Date < today);

        // Most common type
        var topType = EventSummary.FirstOrDefault();
        if (topType is not null)
        {
            MostCommonTypeName = topType.TypeName;
            MostCommonTypeColor = topType.Color;
            MostCommonTypeCount = topType.Count;
        }

        ActiveDaysCount = byDay.Count;
        TypeVarietyCount = EventSummary.Count;

        var culture = System.Globalization.CultureInfo.CurrentCulture;
        var cal = culture.Calendar;
        var rule = culture.DateTimeFormat.CalendarWeekRule;
        var fdw = culture.DateTimeFormat.FirstDayOfWeek;

        // Peak week (week of year per current culture)
        var weekGroup = events
            .GroupBy(e => cal.GetWeekOfYear(e.StartDate, rule, fdw))
            .OrderByDescending(g => g.Count())
            .ThenBy(g => g.Min(x => x.StartDate))
            .First();

        var weekEvents = weekGroup.OrderBy(e => e.StartDate.Date).ToList();
        var firstDay = weekEvents.Min(e => e.StartDate.Date);
        // The label always snaps to a Sunday-to-Saturday week. Example: if the week's first event
        // is on Wednesday the 10th, the label runs from Sunday the 7th to Saturday the 13th.
        var weekStart = firstDay.AddDays(-(int)firstDay.DayOfWeek);
        var weekEnd = weekStart.AddDays(6);
        PeakWeekLabel = $"{weekStart:MMM d} – {weekEnd:MMM d}";
        PeakWeekCount = weekEvents.Count;

        // Free days
        FreeDaysCount = Math.Max(0, daysInMonth - byDay.Keys.Count(d => d.Month == SelectedMonth.Month));

        // Average per week
        var weeksInMonth = Math.Max(1, (int)Math.Ceiling(daysInMonth / 7.0));
        AvgPerWeekLabel = ((double)events.Count / weeksInMonth).ToString("0.#", culture);

        // Next event (upcoming from now)
        var next = events
            .Where(e => e.StartDate >= DateTime.Now)
            .OrderBy(e => e.StartDate)
            .FirstOrDefault();
        if (next is not null)
        {
            NextEventTitle = next.Title;
            // Uses a 12-hour clock with an AM/PM designator from the current culture.
            NextEventDateLabel = next.StartDate.ToString("ddd, MMM d · hh:mm tt", culture);
            HasNextEvent = true;
        }
        else
        {
            NextEventTitle = "—";
            NextEventDateLabel = "—";
            HasNextEvent = false;
        }

        // Weekend vs weekday
        WeekendEventsCount = events.Count(e =>
        {
            var dow = e.StartDate.DayOfWeek;
            return dow == DayOfWeek.Saturday || dow == DayOfWeek.Sunday;
        });
        WeekdayEventsCount = events.Count - WeekendEventsCount;

        // Morning vs afternoon
        MorningEventsCount = events.Count(e => e.StartDate.Hour < 12);
        AfternoonEventsCount = events.Count - MorningEventsCount;

        // Multi-event days
        MultiEventDaysCount = byDay.Count(kv => kv.Value.Count > 1);

        // Coverage %
        CoveragePercent = daysInMonth > 0
            ? (int)Math.Round(byDay.Keys.Count(d => d.Month == SelectedMonth.Month) * 100.0 / daysInMonth)
            : 0;

        // Quietest weekday (by day-of-week event count)
        var quietestDow = events
            .GroupBy(e => e.StartDate.DayOfWeek)
            .OrderBy(g => g.Count())
            .ThenBy(g => g.Key)
            .First();
        QuietestWeekdayLabel = quietestDow.Key.ToString();
        QuietestWeekdayCount = quietestDow.Count();
    }
    /// <summary>Builds a Sun–Sat calendar grid for the currently selected month.</summary>
    private void BuildCalendarGrid(IList<EventListDto> events)
    {
        CalendarWeeks.Clear();

        var monthStart = SelectedMonth;
        var lastDay = SelectedMonth.AddMonths(1).AddDays(-1);

        // Snap grid to full weeks so every row is Sun → Sat.
        var gridStart = monthStart.AddDays(-(int)monthStart.DayOfWeek);
        var gridEnd = lastDay.AddDays(6 - (int)lastDay.DayOfWeek);

        // Index events by their calendar day.
        var byDay = new Dictionary<DateTime, List<EventListDto>>();
        foreach (var e in events ?? Array.Empty<EventListDto>())
        {
            // Days are normalised through ToLocalDate, so UTC timestamps are placed on the
            // viewer's local date.
            var start = ToLocalDate(e.StartDate);
            // Only all-day entries and holidays are spread over their whole range; a timed
            // multi-day event appears on its start day only.
            var end = ShouldSpanCalendarDays(e) ? ToLocalDate(e.EndDate) : start;
            if (end < start) end = start;

            for (var day = start; day <= end; day = day.AddDays(1))
            {
                if (!byDay.TryGetValue(day, out var bucket))
                {
                    bucket = [];
                    byDay[day] = bucket;
                }

                // Guards against placing the same id twice in one day's bucket when the list holds
                // repeated entries.
                if (bucket.All(x => x.Id != e.Id))
                    bucket.Add(e);
            }
        }

        for (var weekStart = gridStart; weekStart <= gridEnd; weekStart = weekStart.AddDays(7))
        {
            var days = new List<CalendarDayCell>(7);
            for (var i = 0; i < 7; i++)
            {
                var date = weekStart.AddDays(i);
                // DateTime equality ignores Kind, so the local-kind keys match these
                // unspecified-kind grid dates that share the same ticks.
                var dayEvents = byDay.TryGetValue(date.Date, out var bucket)
                    ? bucket
                        .OrderBy(e => e.StartDate)
                        .Select(MapEvent)
                        .ToList()
                    : new List<CalendarEventItem>();

                // Comparing month numbers is enough, because the grid reaches only a few days into
                // the neighbouring months.
                days.Add(new CalendarDayCell(
                    date,
                    dayEvents,
                    date.Month == SelectedMonth.Month,
                    date.Date == DateTime.Today));
            }

            CalendarWeeks.Add(new CalendarWeekRow(days));
        }
    }

    /// <summary>User-assigned color wins; otherwise fall back to the category color.</summary>
    private static string GetEventDisplayColor(EventListDto e) =>
        string.IsNullOrEmpty(e.Color) ? ClassifyEvent(e).Color : e.Color;

    /// <summary>
    /// The first matching rule wins, checked against the type name and title lowercased. Example:
    /// "Sick leave birthday" is classed as Birthdays, "(AL) Jane" as Annual Leave, and "Company
    /// trip" as Company Events; anything unmatched becomes Meetings.
    /// </summary>
    private static (string Category, string Color, bool IsSolidHoliday) ClassifyEvent(EventListDto e)
    {
        if (IsHolidayEvent(e))
            return ("Public Holiday", PublicHolidayColor, true);

        var text = $"{e.TypeName} {e.Title}".ToLowerInvariant();
        if (text.Contains("birthday"))
            return ("Birthdays", "#EC4899", false);
        if (text.Contains("(al)") || text.Contains("annual leave"))
            return ("Annual Leave", "#F59E0B", false);
        if (text.Contains("(sl)") || text.Contains("sick"))
            return ("Sick Leave", "#EF4444", false);
        if (text.Contains("emergency"))
            return ("Emergency Leave", "#8B5CF6", false);
        var companyEvent = text.Contains("company")
            || text.Contains("trip")
            || e.Type == EventType.CompanyMeeting
            || e.Type == EventType.Training
            || e.Type == EventType.PersonalTraining;
        if (companyEvent)
            return ("Company Events", "#10B981", false);
        return ("Meetings", "#3B82F6", false);
    }

    /// <summary>
    /// Any event whose colour equals the public-holiday colour counts as a holiday, whatever its
    /// type.
    /// </summary>
    private static bool IsHolidayEvent(EventListDto e)
    {
        if (e.Type == EventType.Holiday)
            return true;
        if (string.Equals(e.TypeName, "Holiday", StringComparison.OrdinalIgnoreCase))
            return true;
        if (string.Equals(e.Color, PublicHolidayColor, StringComparison.OrdinalIgnoreCase))
            return true;

        var text = $"{e.TypeName} {e.Title}".Trim();
        if (text.Length == 0)
            return false;

        var lower = text.ToLowerInvariant();
        if (lower.Contains("public holiday", StringComparison.Ordinal) ||
            lower.Contains("holiday", StringComparison.Ordinal))
            return true;

        // The remaining checks match fixed Arabic-script phrases ordinally against the text
        // without lowercasing.
        return text.Contains("عطلة", StringComparison.Ordinal) ||
               text.Contains("عطله", StringComparison.Ordinal) ||
               text.Contains("العطل", StringComparison.Ordinal) ||
               text.Contains("أجازة رسمية", StringComparison.Ordinal) ||
               text.Contains("اجازة رسمية", StringComparison.Ordinal) ||
               text.Contains("إجازة رسمية", StringComparison.Ordinal);
    }

    /// <summary>
    /// Holidays always use the public-holiday colour and are flagged solid; other events use their
    /// own colour when set, else the category colour.
    /// </summary>
    private static CalendarEventItem MapEvent(EventListDto e)
    {
        var (_, color, isHoliday) = ClassifyEvent(e);
        var display = isHoliday
            ? color
            : (string.IsNullOrEmpty(e.Color) ? color : e.Color);
        return new CalendarEventItem(e.Id, e.Title, display, e.StartDate, isHoliday);
    }

    /// <summary>Compute KPI counters from the server-provided month events and holidays.</summary>
    private void ComputeKpis(IList<EventListDto> events)
    {
        var today = DateTime.Today;
        if (events is null || events.Count == 0)
        {
            // A chained assignment sets all four counters to zero.
            EventsTodayCount = EventsThisMonthCount = HolidaysThisMonthCount = OnLeaveTodayCount = 0;
            HasUpcomingHoliday = false;
            UpcomingHolidayTitle = "—";
            UpcomingHolidayDateLabel = string.Empty;
            return;
        }

        // Each event is classified once here, and the category is reused by the holiday, leave and
        // upcoming-holiday queries below.
        var categorized = events
            .Select(e => (Event: e, Category: ClassifyEvent(e).Category))
            .ToList();

        // CoversDay is inclusive at both ends, so multi-day events count on every day they cover.
        // The on-leave count below counts entries, not distinct people.
        EventsTodayCount = events.Count(e => CoversDay(e, today));

        // Total activities in the month = every event (including public holidays)
        EventsThisMonthCount = events.Count(e =>
        {
            var start = ToLocalDate(e.StartDate);
            var end = ToLocalDate(e.EndDate);
            if (end < start) end = start;
            var monthStart = SelectedMonth.Date;
            var monthEnd = SelectedMonth.AddMonths(1).AddDays(-1);
            return start <= monthEnd && end >= monthStart;
        });

        // Distinct holiday days (multi-day holidays counted as separate days)
        var holidayDates = new HashSet<DateTime>();
        foreach (var (ev, _) in categorized.Where(x => x.Category == "Public Holiday"))
        {
            var start = ToLocalDate(ev.StartDate);
            var end = ToLocalDate(ev.EndDate);
            if (end < start) end = start;
            for (var d = start; d <= end; d = d.AddDays(1))
            {
                if (d.Year == SelectedMonth.Year && d.Month == SelectedMonth.Month)
                    holidayDates.Add(d);
            }
        }
        HolidaysThisMonthCount = holidayDates.Count;

        // On-leave today = any leave category active today
        OnLeaveTodayCount = categorized.Count(x =>
            x.Category is "Annual Leave" or "Sick Leave" or "Emergency Leave"
            && CoversDay(x.Event, today));

        // Picks the earliest holiday starting today or later within the loaded month.
        var upcoming = categorized
            .Where(x => x.Category == "Public Holiday" && ToLocalDate(x.Event.StartDate) >= today)
            .OrderBy(x => x.Event.StartDate)
            .Select(x => x.Event)
            .FirstOrDefault();

        // If nothing is upcoming, fall back to the earliest holiday in the loaded events
        upcoming ??= categorized
            .Where(x => x.Category == "Public Holiday")
            .OrderBy(x => x.Event.StartDate)
            .Select(x => x.Event)
            .FirstOrDefault();

        if (upcoming is not null)
        {
            HasUpcomingHoliday = true;
            UpcomingHolidayTitle = upcoming.Title;
            UpcomingHolidayDateLabel = ToLocalDate(upcoming.StartDate)
                .ToString("MMMM d, yyyy");
        }
        else
        {
            HasUpcomingHoliday = false;
            UpcomingHolidayTitle = "—";
            UpcomingHolidayDateLabel = string.Empty;
        }
    }

    /// <summary>
    /// Both ends are inclusive and compared as local dates. The day argument should have no time
    /// part, as with DateTime.Today; a time of day would fail the end &gt;= day check on a
    /// single-day event.
    /// </summary>
    internal static bool CoversDay(EventListDto e, DateTime day)
    {
        var start = ToLocalDate(e.StartDate);
        var end = ToLocalDate(e.EndDate);
        if (end < start) end = start;
        return start <= day && end >= day;
    }
    /// <summary>
    /// Only UTC values are converted. Local and unspecified values are taken as already local, and
    /// the time part is then dropped. Example: 23:30 UTC in a UTC+3 zone becomes 02:30 and yields
    /// the next day's date.
    /// </summary>
    private static DateTime ToLocalDate(DateTime value)
    {
        var local = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : DateTime.SpecifyKind(value, DateTimeKind.Local);
        return local.Date;
    }

    /// <summary>Holidays and all-day events span several boxes on the month grid.</summary>
    private static bool ShouldSpanCalendarDays(EventListDto e) =>
        e.IsAllDay || IsHolidayEvent(e);

    /// <summary>Loads the departments for the filter list, sorted by name.</summary>
    private async Task LoadDepartmentsAsync()
    {
        try
        {
            var departments = await _departmentService.GetDepartmentsForSelectAsync();
            // The current name is remembered so the selection can be restored after the list is
            // rebuilt.
            var currentSelection = SelectedDepartment;

            // Set before clearing, so selection changes during the rebuild do not start loads; the
            // finally block resets it even if the service call throws.
            _suppressDepartmentReload = true;
            _departmentIdsByName.Clear();
            Departments.Clear();
            Departments.Add(AllDepartmentsLabel);

            // A null result leaves only the "all" entry.
            var sorted = departments?.OrderBy(d => d.Name);
            foreach (var dept in sorted ?? Enumerable.Empty<DepartmentSelectDto>())
            {
                // Names must be unique to act as keys; for a repeated name, the first in sorted
                // order keeps its id and later ones are skipped.
                if (_departmentIdsByName.ContainsKey(dept.Name))
                    continue;

                _departmentIdsByName[dept.Name] = dept.Id;
                Departments.Add(dept.Name);
            }

            // Falls back to the "all" entry when the earlier department no longer exists; this
            // change starts no load because suppression is still on.
            SelectedDepartment = Departments.Contains(currentSelection)
                ? currentSelection
                : AllDepartmentsLabel;
        }
        finally
        {
            _suppressDepartmentReload = false;
        }
    }

    /// <summary>
    /// Returns null for the "all" label or any unknown name, which loads events without a
    /// department filter.
    /// </summary>
    private Guid? GetSelectedDepartmentId() =>
        _departmentIdsByName.TryGetValue(SelectedDepartment, out var id) ? id : null;

    /// <summary>
    /// Generated hook that runs after SelectedMonth takes a new value; the load it starts
    /// supersedes any load still in flight.
    /// </summary>
    partial void OnSelectedMonthChanged(DateTime value)
    {
        UpdateMonthLabel();
        OnPropertyChanged(nameof(DateRangeLabel));
        _ = LoadEventsAsync();
    }

    partial void OnSelectedDepartmentChanged(string value)
    {
        if (_suppressDepartmentReload)
            return;

        _ = LoadEventsAsync();
    }
}

/// <summary>
/// DateLabel compares against today and tomorrow exactly, which works because Date is already a
/// start date with its time removed.
/// </summary>
public record EventGroup(DateTime Date, List<EventListDto> Events)
{
    public string DateLabel => Date == DateTime.Today ? "Today"
                             : Date == DateTime.Today.AddDays(1) ? "Tomorrow"
                             : Date.ToString("dddd, MMMM dd");
}

public record CalendarWeekRow(IReadOnlyList<CalendarDayCell> Days);

public record CalendarEventItem(
    Guid Id,
    string Title,
    string DisplayColor,
    DateTime StartDate,
    bool IsSolid = false)
{
    /// <summary>
    /// A six-digit "#RRGGBB" colour gets alpha 0x22 (about 13% opacity), e.g. "#3B82F6" becomes
    /// "#223B82F6". Null values and other lengths fall back to a default tint.
    /// </summary>
    public string LightColor => (DisplayColor?.TrimStart('#')) is { Length: 6 } h
        ? "#22" + h
        : "#226366F1";
}

public record EventTypeSummary(string TypeName, string Color, int Count);

public record EventCategoryLegend(string Name, string Color)
{
    /// <summary>
    /// The resource key keeps only the name's letters and digits, e.g. "Company Events" looks up
    /// "CalCat_CompanyEvents", and the plain name is shown when the key is missing.
    /// </summary>
    public string DisplayName => Res("CalCat_" + new string(Name.Where(char.IsLetterOrDigit).ToArray()), Name);
    static string Res(string key, string fb)
        => System.Windows.Application.Current?.Resources[key] as string ?? fb;
}

public record CalendarDayCell(
    DateTime Date,
    List<CalendarEventItem> Events,
    bool IsCurrentMonth,
    bool IsToday)
{
    public int DayNumber => Date.Day;
    public bool IsWeekend => Date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;
    /// <summary>
    /// The cell shows at most three chips. With five events, OverflowCount is 2 and HasOverflow is
    /// true. A new list is built on every read.
    /// </summary>
    public IReadOnlyList<CalendarEventItem> VisibleEvents => Events.Take(3).ToList();
    public int OverflowCount => Math.Max(0, Events.Count - 3);
    public bool HasOverflow => OverflowCount > 0;
    public bool HasEvents => Events.Count > 0;
    public int EventCount => Events.Count;
}
