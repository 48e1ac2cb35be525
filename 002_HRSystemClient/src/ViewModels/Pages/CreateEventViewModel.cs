/*
 * Backs a drawer form that either creates a new event or edits an existing one, exposing the
 * entered fields as observable properties for data binding. OpenDrawer resets the form and loads
 * departments, while LoadForEditAsync resets it, records the edit id, fetches the event and copies
 * its values into the fields on the UI dispatcher. Typing in the participant box starts a
 * debounced search that mixes department and employee hits. Choosing a hit adds either a
 * department filter chip or an employee chip. On save, the chips expand into a set of employee ids
 * and the local date and time slot become UTC. A create or update DTO then goes to the event
 * service, after which a change message is sent and the drawer closes through the messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Services;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages
{
    public partial class CreateEventViewModel : ObservableObject
    {
        private readonly IEventService _eventService;
        private readonly IEmployeeService _employeeService;
        private readonly IDepartmentService _departmentService;
        private readonly INotificationService _notifications;
        /// <summary>
        /// Tracks the pending participant search; each new query cancels and disposes the previous
        /// source, so only the latest search writes results.
        /// </summary>
        private CancellationTokenSource? _participantSearchCts;
        /// <summary>
        /// Null in create mode; an id here switches saving to the update path. IsEditMode,
        /// DrawerTitle and SaveButtonText are computed from it, so they refresh only through
        /// NotifyEditModeChanged.
        /// </summary>
        private Guid? _editingEventId;

        public bool IsEditMode => _editingEventId.HasValue;

        public string DrawerTitle => IsEditMode
            ? Res("Event_EditEvent", "Edit Event")
            : Res("Event_CreateNewEvent", "Create New Event");

        public string SaveButtonText => IsEditMode
            ? Res("Btn_SaveChanges", "Save Changes")
            : Res("Event_CreateEvent", "Create Event");

        /// <summary>
        /// Department list sorted by name, shared by search results and the chip rebuild; the
        /// search fills it lazily when empty, and any load failure leaves it empty instead of
        /// throwing.
        /// </summary>
        private List<DepartmentSelectDto> _departmentsFromDb = [];
        /// <summary>
        /// Carries the loaded event's IsActive flag through editing so an update sends it back
        /// unchanged; reset to true for new events.
        /// </summary>
        private bool _editingIsActive = true;

        [ObservableProperty]
        private string _eventName = string.Empty;

        /// <summary>
        /// Set to Categories[0] in the constructor and on every reset, so it is non-null before
        /// bindings read it.
        /// </summary>
        [ObservableProperty]
        private CategoryItem _selectedCategory = null!;

        [ObservableProperty]
        private string _eventNameError = string.Empty;

        [ObservableProperty]
        private bool _hasEventNameError;

        [ObservableProperty]
        private DateTime? _startDate;

        [ObservableProperty]
        private DateTime? _endDate;

        [ObservableProperty]
        private string? _selectedStartTime;

        [ObservableProperty]
        private string? _selectedEndTime;

        /// <summary>
        /// MapCategoryToEventType matches on each item's Name and MapEventTypeToCategory picks
        /// items by index, so reordering or renaming entries changes both mappings.
        /// </summary>
        public ObservableCollection<CategoryItem> Categories { get; } = new()
        {
            new CategoryItem("Townhall", "M19 3h-1V1h-2v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V8h14v11zM7 10h5v5H7z"),
            new CategoryItem("Training", "M5 13.18v4L12 21l7-3.82v-4L12 17l-7-3.82zM12 3L1 9l11 6 9-4.91V17h2V9L12 3z"),
            new CategoryItem("Meeting", "M20 2H4c-1.1 0-1.99.9-1.99 2L2 22l4-4h14c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zM6 9h12v2H6V9zm8 5H6v-2h8v2zm4-6H6V6h12v2z"),
            new CategoryItem("Interview", "M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z"),
            new CategoryItem("Holiday", "M6 22h12l-6-6-6 6zM14 2v4l2.29 2.29-2.88 2.88 1.42 1.42 2.88-2.88L20 12V2h-6zm-4 0H4v10l2.29-2.29 4 4.01 1.42-1.42-4.01-4L10 6V2z")
        };

        /// <summary>
        /// Filled once by BuildTimeSlots with 48 half-hour labels.
        /// </summary>
        public ObservableCollection<string> TimeSlots { get; } = new();

        [ObservableProperty]
        private string _location = string.Empty;

        [ObservableProperty]
        private string _participantSearchQuery = string.Empty;

        public ObservableCollection<ParticipantSearchItem> ParticipantSearchResults { get; } = new();

        [ObservableProperty]
        private bool _isParticipantSearchOpen;

        public ObservableCollection<ParticipantChip> SelectedParticipants { get; } = new();

        public ObservableCollection<DepartmentFilterChip> DepartmentFilters { get; } = new();

        [ObservableProperty]
        private bool _emailNotification = true;

        [ObservableProperty]
        private bool _pushNotification;

        public CreateEventViewModel(
            IEventService eventService,
            IEmployeeService employeeService,
            IDepartmentService departmentService,
            INotificationService notifications)
        {
            _eventService = eventService;
            _employeeService = employeeService;
            _departmentService = departmentService;
            _notifications = notifications;
            SelectedCategory = Categories[0];
            BuildTimeSlots();
        }

        /// <summary>
        /// Runs on every change of the search text, including clears made by other methods;
        /// cancelling first stops a delayed search for an older term at its next await or check.
        /// </summary>
        partial void OnParticipantSearchQueryChanged(string value)
        {
            _participantSearchCts?.Cancel();
            _participantSearchCts?.Dispose();
            _participantSearchCts = null;

            // Queries shorter than two non-space characters close the popup without calling any
            // service; for example "a " trims to length 1 and is dropped.
            if (string.IsNullOrWhiteSpace(value) || value.Trim().Length < 2)
            {
                ParticipantSearchResults.Clear();
                IsParticipantSearchOpen = false;
                return;
            }

            _participantSearchCts = new CancellationTokenSource();
            var token = _participantSearchCts.Token;
            // Fire-and-forget: the task catches its own exceptions, so nothing awaits it here.
            _ = SearchParticipantsDebouncedAsync(value.Trim(), token);
        }

        private async Task SearchParticipantsDebouncedAsync(string term, CancellationToken ct)
        {
            try
            {
                // Debounce: another keystroke within 350 ms cancels this token, and the delay
                // throws OperationCanceledException, which is caught below.
                await Task.Delay(350, ct);

                // Departments are fetched here only when OpenDrawer or LoadForEditAsync has not
                // already filled the list, or that load failed.
                if (_departmentsFromDb.Count == 0)
                {
                    try
                    {
                        var departments = await _departmentService.GetDepartmentsForSelectAsync();

                        // Checked after the await because the service call is not given the token.
                        if (ct.IsCancellationRequested)
                            return;

                        _departmentsFromDb = departments
                            ?.OrderBy(d => d.Name)
                            .ToList() ?? [];
                    }
                    catch
                    {
                        _departmentsFromDb = [];
                    }
                }

                var employees = await _employeeService.SearchEmployeesAsync(term)
                                ?? new List<EmployeeListDto>();

                // Drops stale results when a newer query arrived while the employee search was
                // running; a null service result was already treated as no employees.
                if (ct.IsCancellationRequested)
                    return;

                var combined = BuildCombinedSearchResults(term, employees);

                ParticipantSearchResults.Clear();
                foreach (var item in combined)
                    ParticipantSearchResults.Add(item);

                // The popup opens only when at least one department or employee matched.
                IsParticipantSearchOpen = ParticipantSearchResults.Count > 0;
            }
            catch (OperationCanceledException)
            {
                // superseded by a newer keystroke
            }
            catch (Exception)
            {
                // Any other failure clears and closes the popup silently instead of surfacing an
                // error.
                ParticipantSearchResults.Clear();
                IsParticipantSearchOpen = false;
            }
        }

        /// <summary>
        /// Builds the popup list in fixed order: the optional All Departments entry, then matching
        /// departments, then employees, skipping anything already chosen.
        /// </summary>
        private List<ParticipantSearchItem> BuildCombinedSearchResults(
            string term,
            IReadOnlyList<EmployeeListDto> employees)
        {
            var results = new List<ParticipantSearchItem>();
            var needle = term.Trim();
            var departmentLabel = Res("Event_Department", "Department");
            var employeeLabel = Res("Event_Employee", "Employee");
            // The All Departments title comes from resources, so matching it depends on the active
            // language; the two literal substrings checked below also let a query reach it.
            var allDepartmentsTitle = Res("Att_AllDepartments", "All Departments");

            // Offer "All Departments" when the query could match it and it is not already a filter
            if (allDepartmentsTitle.Contains(needle, StringComparison.OrdinalIgnoreCase) ||
                needle.Contains("all", StringComparison.OrdinalIgnoreCase) ||
                needle.Contains("جميع", StringComparison.OrdinalIgnoreCase))
            {
                if (!DepartmentFilters.Any(d => d.IsAll))
                {
                    results.Add(new ParticipantSearchItem(
                        ParticipantSearchKind.Department,
                        allDepartmentsTitle,
                        departmentLabel,
                        DepartmentId: null,
                        EmployeeId: null,
                        IsAllDepartment: true));
                }
            }

            // Matches by case-insensitive substring, e.g. "eng" matches "Engineering"; Take(6)
            // applies before the already-filtered skip, so fewer than six may appear.
            foreach (var dept in _departmentsFromDb
                         .Where(d => d.Name.Contains(needle, StringComparison.OrdinalIgnoreCase))
                         .Take(6))
            {
                var alreadyFiltered = DepartmentFilters.Any(d => !d.IsAll && d.Id == dept.Id);
                if (alreadyFiltered)
                    continue;

                results.Add(new ParticipantSearchItem(
                    ParticipantSearchKind.Department,
                    dept.Name,
                    departmentLabel,
                    DepartmentId: dept.Id,
                    EmployeeId: null,
                    IsAllDepartment: false));
            }

            // Employees already shown as chips are excluded before Take(8), so up to eight new
            // employees appear.
            var selectedEmployeeIds = SelectedParticipants
                .Where(p => p.EmployeeId.HasValue)
                .Select(p => p.EmployeeId!.Value)
                .ToHashSet();

            foreach (var employee in employees
                         .Where(e => !selectedEmployeeIds.Contains(e.Id))
                         .Take(8))
            {
                // With label "Employee" and department "Sales" the subtitle is "Employee · Sales";
                // a blank department leaves just the label.
                var subtitle = string.IsNullOrWhiteSpace(employee.DepartmentName)
                    ? employeeLabel
                    : $"{employeeLabel} · {employee.DepartmentName}";

                results.Add(new ParticipantSearchItem(
                    ParticipantSearchKind.Employee,
                    employee.FullName,
                    subtitle,
                    DepartmentId: null,
                    EmployeeId: employee.Id,
                    IsAllDepartment: false));
            }

            return results;
        }

        /// <summary>
        /// Department items go to AddDepartmentFromSearch; employee items become a chip unless that
        /// id is already selected.
        /// </summary>
        [RelayCommand]
        private void AddParticipantFromSearch(ParticipantSearchItem? item)
        {
            if (item is null)
                return;

            if (item.Kind == ParticipantSearchKind.Department)
            {
                AddDepartmentFromSearch(item);
            }
            else if (item.EmployeeId.HasValue &&
                     !SelectedParticipants.Any(p => p.EmployeeId == item.EmployeeId))
            {
                SelectedParticipants.Add(new ParticipantChip(item.Title, false, item.EmployeeId));
            }

            // Clearing the query also fires OnParticipantSearchQueryChanged, cancelling any
            // pending search; the explicit clear and close shut the popup immediately.
            ParticipantSearchQuery = string.Empty;
            ParticipantSearchResults.Clear();
            IsParticipantSearchOpen = false;
        }

        /// <summary>
        /// Keeps the chips consistent: the All chip replaces every other chip, and adding a
        /// specific department removes the All chip first.
        /// </summary>
        private void AddDepartmentFromSearch(ParticipantSearchItem item)
        {
            if (item.IsAllDepartment)
            {
                DepartmentFilters.Clear();
                DepartmentFilters.Add(new DepartmentFilterChip(null,
                    Res("Att_AllDepartments", "All Departments"), true));
                return;
            }

            // A department item without an id adds nothing.
            if (item.DepartmentId is not Guid departmentId)
                return;

            var allBadge = DepartmentFilters.FirstOrDefault(d => d.IsAll);
            if (allBadge is not null)
                DepartmentFilters.Remove(allBadge);

            // Duplicate department ids are ignored.
            if (DepartmentFilters.Any(d => d.Id == item.DepartmentId))
                return;

            DepartmentFilters.Add(new DepartmentFilterChip(item.DepartmentId, item.Title, false));
        }

        /// <summary>
        /// Produces labels from 12:00 AM through 11:30 PM in 30-minute steps; hour 13, minute 30
        /// becomes "01:30 PM".
        /// </summary>
        private void BuildTimeSlots()
        {
            for (int h = 0; h < 24; h++)
            {
                for (int m = 0; m < 60; m += 30)
                    TimeSlots.Add(FormatTimeSlot(h, m));
            }
        }

        /// <summary>
        /// Starts a fresh create session; department loading is not awaited, so chips fill in after
        /// the drawer shows.
        /// </summary>
        [RelayCommand]
        private void OpenDrawer()
        {
            ResetFormForCreate();
            _ = LoadDepartmentFiltersAsync(preferredDepartmentId: null);
        }

        /// <summary>Load an existing event into the drawer for editing (same drawer as create).</summary>
        public async Task LoadForEditAsync(Guid eventId)
        {
            // The reset clears any previous edit state first; the id is set afterward so the title
            // switches to edit while the fetch runs.
            ResetFormForCreate();
            _editingEventId = eventId;
            NotifyEditModeChanged();

            try
            {
                var evt = await _eventService.GetByIdAsync(eventId);
                // A missing event returns the drawer to create mode and reports an error.
                if (evt is null)
                {
                    _editingEventId = null;
                    NotifyEditModeChanged();
                    _notifications.ShowError("Event", "Event not found.");
                    return;
                }

                // Departments load before the form is filled so the event's department, if present
                // in the list, becomes the only filter chip.
                await LoadDepartmentFiltersAsync(evt.DepartmentId);

                // Fields and collections are assigned through the WPF dispatcher so bound
                // properties change on the UI thread.
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var startLocal = ToLocalDateTime(evt.StartDate);
                    var endLocal = ToLocalDateTime(evt.EndDate);

                    EventName = evt.Title;
                    SelectedCategory = MapEventTypeToCategory(evt.Type);
                    StartDate = startLocal.Date;
                    EndDate = endLocal.Date;
                    // Times are rounded to the nearest half hour to pick a slot, e.g. 10:20
                    // becomes "10:30 AM".
                    SelectedStartTime = MatchTimeSlot(startLocal);
                    SelectedEndTime = MatchTimeSlot(endLocal);
                    Location = evt.Location ?? string.Empty;
                    EmailNotification = evt.EmailNotification;
                    PushNotification = evt.PushNotification;
                    _editingIsActive = evt.IsActive;

                    // Loaded participants become employee chips; department filters are restored
                    // only from the event's single DepartmentId.
                    SelectedParticipants.Clear();
                    foreach (var p in evt.Participants)
                        SelectedParticipants.Add(new ParticipantChip(p.EmployeeName, false, p.EmployeeId));
                });
            }
            catch (Exception ex)
            {
                // Any failure leaves the drawer in create mode and shows the exception message.
                _editingEventId = null;
                NotifyEditModeChanged();
                _notifications.ShowError("Event", ex.Message);
            }
        }

        /// <summary>
        /// Setting ParticipantSearchQuery to empty here also cancels any pending search through its
        /// change hook.
        /// </summary>
        private void ResetFormForCreate()
        {
            _editingEventId = null;
            _editingIsActive = true;
            EventName = string.Empty;
            SelectedCategory = Categories[0];
            StartDate = null;
            EndDate = null;
            SelectedStartTime = null;
            SelectedEndTime = null;
            Location = string.Empty;
            ParticipantSearchQuery = string.Empty;
            ParticipantSearchResults.Clear();
            IsParticipantSearchOpen = false;
            SelectedParticipants.Clear();
            DepartmentFilters.Clear();
            EmailNotification = true;
            PushNotification = false;
            HasEventNameError = false;
            NotifyEditModeChanged();
        }

        /// <summary>
        /// Bindings to the three computed members see a change only when these notifications are
        /// raised after _editingEventId changes.
        /// </summary>
        private void NotifyEditModeChanged()
        {
            OnPropertyChanged(nameof(IsEditMode));
            OnPropertyChanged(nameof(DrawerTitle));
            OnPropertyChanged(nameof(SaveButtonText));
        }

        /// <summary>
        /// Always refetches, replacing whatever the search cached, then rebuilds the chips on the
        /// UI thread.
        /// </summary>
        private async Task LoadDepartmentFiltersAsync(Guid? preferredDepartmentId)
        {
            try
            {
                _departmentsFromDb = (await _departmentService.GetDepartmentsForSelectAsync())
                    ?.OrderBy(d => d.Name)
                    .ToList() ?? [];
            }
            catch
            {
                _departmentsFromDb = [];
            }

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                RebuildDepartmentChips(preferredDepartmentId);
            });
        }

        /// <summary>
        /// Yields at most one chip: the preferred department if it is in the loaded list; a null or
        /// unknown id leaves no chips.
        /// </summary>
        private void RebuildDepartmentChips(Guid? preferredDepartmentId)
        {
            DepartmentFilters.Clear();

            if (preferredDepartmentId is null)
                return;

            var match = _departmentsFromDb.FirstOrDefault(d => d.Id == preferredDepartmentId.Value);
            if (match is not null)
                DepartmentFilters.Add(new DepartmentFilterChip(match.Id, match.Name, false));
        }

        /// <summary>
        /// Looks up a localized string in application resources, falling back to the given text
        /// when the key is missing or not a string.
        /// </summary>
        private static string Res(string key, string fallback) =>
            System.Windows.Application.Current.Resources[key] as string ?? fallback;

        /// <summary>
        /// Removing the All chip leaves no filters, so saving then adds no department members.
        /// </summary>
        [RelayCommand]
        private void RemoveDepartmentFilter(DepartmentFilterChip? department)
        {
            if (department is null)
                return;

            DepartmentFilters.Remove(department);
        }

        /// <summary>
        /// Closing goes through the messenger, so the view listening for
        /// CloseCreateEventDrawerMessage hides the drawer; Cancel and a successful save both route
        /// here.
        /// </summary>
        [RelayCommand]
        private void CloseDrawer()
        {
            WeakReferenceMessenger.Default.Send(new CloseCreateEventDrawerMessage());
        }

        [RelayCommand]
        private void RemoveParticipant(ParticipantChip? chip)
        {
            SelectedParticipants.Remove(chip!);
        }

        /// <summary>
        /// Validates, builds local start and end times, expands chips into employee ids, then
        /// creates or updates depending on _editingEventId.
        /// </summary>
        [RelayCommand]
        private async Task CreateEventAsync()
        {
            // A blank name sets the error flag and message and stops before any other check.
            HasEventNameError = string.IsNullOrWhiteSpace(EventName);
            if (HasEventNameError)
            {
                EventNameError = "Event name is required";
                return;
            }

            // Only the start date is required; the end date is optional.
            if (StartDate is null)
            {
                WeakReferenceMessenger.Default.Send(
                    new ShowErrorDialogMessage("Validation", "Start date is required."));
                return;
            }

            var eventType = MapCategoryToEventType(SelectedCategory);
            var isHoliday = eventType == EventType.Holiday;

            var startLocal = CombineLocal(StartDate.Value, SelectedStartTime);
            // Only holidays use EndDate, falling back to the start date; other types end on the
            // start day. A missing end slot reuses the start slot, and CombineLocal defaults to
            // 9:00.
            var endLocal = CombineLocal(isHoliday ? (EndDate ?? StartDate.Value) : StartDate.Value,
                                       SelectedEndTime ?? SelectedStartTime);
            // When the end is not after the start, a holiday runs to the last tick of its start
            // day and other events last one hour, e.g. a 10:00 AM meeting with no end slot ends at
            // 11:00 AM.
            if (endLocal <= startLocal)
                endLocal = isHoliday ? startLocal.Date.AddDays(1).AddTicks(-1) : startLocal.AddHours(1);

            // The Local kind set by CombineLocal makes ToUniversalTime convert from the machine's
            // time zone.
            var startUtc = startLocal.ToUniversalTime();
            var endUtc = endLocal.ToUniversalTime();

            List<Guid> participantIds;
            Guid? primaryDepartmentId;
            // A failure while resolving participants is shown and aborts the save.
            try
            {
                (participantIds, primaryDepartmentId) = await ResolveParticipantsAndDepartmentAsync();
            }
            catch (Exception ex)
            {
                _notifications.ShowError("Event", ex.Message);
                return;
            }

            // Sent as Color only for holidays; other types send null.
            const string defaultHolidayColor = "#DC2626";

            try
            {
                // An edit id builds UpdateEventDto, which also carries Id and the preserved
                // IsActive flag; otherwise CreateEventDto uses the same values.
                if (_editingEventId is Guid editId)
                {
                    var updateDto = new UpdateEventDto(
                        Id: editId,
                        Title: EventName.Trim(),
                        Description: null,
                        StartDate: startUtc,
                        EndDate: endUtc,
                        Location: string.IsNullOrWhiteSpace(Location) ? null : Location.Trim(),
                        Type: eventType,
                        IsAllDay: isHoliday,
                        IsRecurring: false,
                        RecurrencePattern: null,
                        Color: isHoliday ? defaultHolidayColor : null,
                        IsActive: _editingIsActive,
                        DepartmentId: primaryDepartmentId,
                        ParticipantEmployeeIds: participantIds,
                        EmailNotification: EmailNotification,
                        PushNotification: PushNotification);

                    await _eventService.UpdateAsync(updateDto);
                    _notifications.ShowSuccess("Event Updated", $"\"{EventName.Trim()}\" has been updated.");
                }
                else
                {
                    var dto = new CreateEventDto(
                        Title: EventName.Trim(),
                        Description: null,
                        StartDate: startUtc,
                        EndDate: endUtc,
                        Location: string.IsNullOrWhiteSpace(Location) ? null : Location.Trim(),
                        Type: eventType,
                        IsAllDay: isHoliday,
                        IsRecurring: false,
                        RecurrencePattern: null,
                        Color: isHoliday ? defaultHolidayColor : null,
                        DepartmentId: primaryDepartmentId,
                        ParticipantEmployeeIds: participantIds,
                        EmailNotification: EmailNotification,
                        PushNotification: PushNotification);

                    await _eventService.CreateAsync(dto);
                    _notifications.ShowSuccess("Event Created", $"\"{EventName.Trim()}\" has been created successfully.");
                }

                // Listeners are told events changed, then the drawer closes; both happen only
                // after the service call returned without throwing.
                WeakReferenceMessenger.Default.Send(new EventsChangedMessage());
                CloseDrawerCommand.Execute(null);
            }
            catch (ApiException)
            {
            }
            catch (TenantException)
            {
            }
        }
        /// <summary>
        /// Merges chosen employees with members of the filter chips into one set, so an employee
        /// selected both ways is sent once.
        /// </summary>
        private async Task<(List<Guid> participantIds, Guid? departmentId)> ResolveParticipantsAndDepartmentAsync()
        {
            var employeeIds = SelectedParticipants
                .Where(p => p.EmployeeId.HasValue)
                .Select(p => p.EmployeeId!.Value)
                .ToHashSet();

            // The All chip takes precedence: when present, every active employee is fetched page
            // by page sorted by full name, and concrete department chips are not fetched.
            var expandAllActiveEmployees = DepartmentFilters.Any(d => d.IsAll);
            var concreteDepartments = DepartmentFilters
                .Where(d => !d.IsAll && d.Id.HasValue)
                .ToList();

            if (expandAllActiveEmployees)
            {
                var employees = await PagedFetchHelper.FetchAllAsync(
                    (page, pageSize) => _employeeService.GetEmployeesAsync(new EmployeeFilterDto(
                        SearchTerm: null,
                        DepartmentId: null,
                        PositionId: null,
                        EmploymentStatus: null,
                        EmploymentType: null,
                        HireDateFrom: null,
                        HireDateTo: null,
                        IsActive: true,
                        Page: page,
                        PageSize: pageSize,
                        SortBy: "FullName",
                        SortDescending: false)));

                foreach (var e in employees)
                    employeeIds.Add(e.Id);
            }
            else
            {
                // Each department's members are fetched one call at a time; a null member list
                // adds nothing.
                foreach (var dept in concreteDepartments)
                {
                    var members = await _departmentService.GetDepartmentEmployeesAsync(dept.Id!.Value);
                    if (members is not null)
                    {
                        foreach (var e in members)
                            employeeIds.Add(e.Id);
                    }
                }
            }

            // A DepartmentId is sent only when exactly one concrete department chip exists; zero,
            // several, or the All chip alone give null.
            Guid? primaryDepartment = concreteDepartments.Count == 1
                ? concreteDepartments[0].Id
                : null;

            return (employeeIds.ToList(), primaryDepartment);
        }

        /// <summary>
        /// Matches by category name; Interview and any unknown name map to Other.
        /// </summary>
        private static EventType MapCategoryToEventType(CategoryItem c) => c.Name switch
        {
            "Townhall" => EventType.Town_Hall,
            "Training" => EventType.Training,
            "Meeting" => EventType.Meeting,
            "Interview" => EventType.Other,
            "Holiday" => EventType.Holiday,
            _ => EventType.Other
        };

        /// <summary>
        /// Picks by index into Categories, so a saved Interview, stored as Other, reopens as
        /// Interview.
        /// </summary>
        private CategoryItem MapEventTypeToCategory(EventType type) => type switch
        {
            EventType.Town_Hall => Categories[0],  // Townhall
            EventType.Training => Categories[1],   // Training
            EventType.Meeting => Categories[2],    // Meeting
            EventType.Holiday => Categories[4],    // Holiday
            EventType.Leave => Categories[4],      // Map Leave to Holiday style
            _ => Categories[3]                     // Interview/Other/etc
        };

        /// <summary>
        /// Unspecified kinds are assumed to already be local and are only relabelled, not shifted.
        /// </summary>
        private static DateTime ToLocalDateTime(DateTime value) => value.Kind switch
        {
            DateTimeKind.Utc => value.ToLocalTime(),
            DateTimeKind.Local => value,
            _ => DateTime.SpecifyKind(value, DateTimeKind.Local)
        };

        /// <summary>
        /// Returns the equal entry from TimeSlots, or the built label when none matches; the slots
        /// cover every half hour, so a match is normally found.
        /// </summary>
        private string? MatchTimeSlot(DateTime local)
        {
            var rounded = RoundToHalfHour(local);
            var label = FormatTimeSlot(rounded.Hour, rounded.Minute);
            return TimeSlots.FirstOrDefault(s => string.Equals(s, label, StringComparison.Ordinal))
                   ?? label;
        }

        /// <summary>
        /// Minutes 0–14 round down to :00, 15–44 to :30, and 45–59 up to the next hour, rolling
        /// over the day; e.g. 23:50 becomes 00:00 on the next date.
        /// </summary>
        private static DateTime RoundToHalfHour(DateTime local)
        {
            var minute = local.Minute;
            if (minute < 15)
                return new DateTime(local.Year, local.Month, local.Day, local.Hour, 0, 0, DateTimeKind.Local);
            if (minute < 45)
                return new DateTime(local.Year, local.Month, local.Day, local.Hour, 30, 0, DateTimeKind.Local);
            var next = local.Date.AddHours(local.Hour + 1);
            return new DateTime(next.Year, next.Month, next.Day, next.Hour, 0, 0, DateTimeKind.Local);
        }

        /// <summary>
        /// Zero-padded 12-hour labels: hour 0 gives "12:00 AM", hour 12 gives "12:00 PM", hour 9
        /// minute 30 gives "09:30 AM".
        /// </summary>
        private static string FormatTimeSlot(int hour24, int minute)
        {
            var hour12 = hour24 % 12 == 0 ? 12 : hour24 % 12;
            var ampm = hour24 < 12 ? "AM" : "PM";
            return $"{hour12:D2}:{minute:D2} {ampm}";
        }

        /// <summary>
        /// Tries the 12-hour and 24-hour exact formats first, then a general invariant-culture
        /// parse; a blank or unparseable slot becomes 9:00 on that date.
        /// </summary>
        private static DateTime CombineLocal(DateTime date, string? timeSlot)
        {
            var day = date.Date;
            if (string.IsNullOrWhiteSpace(timeSlot))
                return DateTime.SpecifyKind(day.AddHours(9), DateTimeKind.Local);

            // Example: "01:30 PM" parses with "hh:mm tt" to 13:30, giving 13:30 local on the given
            // day.
            if (DateTime.TryParseExact(timeSlot.Trim(), ["hh:mm tt", "h:mm tt", "HH:mm", "H:mm"],
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
                return DateTime.SpecifyKind(day.Add(parsed.TimeOfDay), DateTimeKind.Local);

            if (DateTime.TryParse(timeSlot, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                return DateTime.SpecifyKind(day.Add(parsed.TimeOfDay), DateTimeKind.Local);

            return DateTime.SpecifyKind(day.AddHours(9), DateTimeKind.Local);
        }

        /// <summary>
        /// Cancel clears nothing itself; the form keeps its values until the next OpenDrawer or
        /// LoadForEditAsync resets it.
        /// </summary>
        [RelayCommand]
        private void Cancel()
        {
            CloseDrawerCommand.Execute(null);
        }
    }
}
