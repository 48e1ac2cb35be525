/*
 * Drives a three-step company setup wizard: step 1 collects company name, phone and country (which
 * seeds the holiday list), step 2 builds departments with a head and members, and step 3 ends the
 * footer navigation before LaunchDashboardAsync submits everything through the setup service. On
 * construction it checks whether setup is already complete, then loads employees and departments
 * from the backend into AllEmployees and Departments, which every picker and member list draws
 * from. Department saves hit the backend at once: members without an Id are first created as
 * minimal employees, then membership is replaced by a sync call. A session counter makes late
 * detail loads for a department the user has left drop their results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels;

public partial class CompanySetupViewModel : ObservableObject
{
    /// <summary>
    /// Injected services, all assigned once in the constructor.
    /// </summary>
    private readonly ICompanySetupService _companySetupService;
    private readonly INavigationService _navigationService;
    private readonly INotificationService _notifications;
    private readonly IEmployeeService _employeeService;
    private readonly IDepartmentService _departmentService;
    private readonly ISessionManager _sessionManager;
    private readonly ITenantService _tenantService;
    /// <summary>
    /// Stays false until the first Save and Continue on step 1, so an empty company name is not
    /// flagged before the user has tried to advance; it is never reset afterwards.
    /// </summary>
    private bool _isCompanyProfileValidationTriggered;
    /// <summary>
    /// Allows only digits, whitespace, plus, hyphen and parentheses; the * quantifier means an
    /// empty string also matches.
    /// </summary>
    private static readonly Regex PhoneCharRegex = new(@"^[\d\s+\-()\+]*$", RegexOptions.Compiled);
    /// <summary>
    /// Only digits count toward this limit, so formatting is free: "+20 (10) 1234-5678" has 12
    /// digits and passes.
    /// </summary>
    private const int MaxPhoneDigits = 15;
    /// <summary>
    /// Colour is picked by AllEmployees.Count modulo the palette length at creation time, so the
    /// sixth employee added reuses the first colour.
    /// </summary>
    private static readonly string[] _avatarPalette = ["#074BB6", "#10B981", "#F59E0B", "#6366F1", "#EC4899"];
    /// <summary>
    /// Set by a department create attempt or by leaving step 2 with no departments;
    /// ClearDepartmentForm resets it so a fresh form shows no errors.
    /// </summary>
    private bool _isDepartmentValidationTriggered;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCompanyNameError))]
    private string _companyName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPhoneNumberError))]
    [NotifyPropertyChangedFor(nameof(PhoneNumberErrorMessage))]
    private string _phoneNumber = string.Empty;

    [ObservableProperty]
    private string _selectedCountry = "Egypt";

    /// <summary>
    /// Whitespace-only names count as missing; because the trigger flag is a plain field, callers
    /// raise this property by hand when the flag flips.
    /// </summary>
    public bool HasCompanyNameError =>
        _isCompanyProfileValidationTriggered && string.IsNullOrWhiteSpace(CompanyName);

    /// <summary>
    /// Unlike the name check this is not gated by a trigger flag, so the error shows while typing;
    /// an empty phone is valid, and a whitespace-only one has zero digits and also passes.
    /// </summary>
    public bool HasPhoneNumberError => !string.IsNullOrEmpty(PhoneNumber)
        && (!PhoneCharRegex.IsMatch(PhoneNumber)
            || PhoneNumber.Count(char.IsDigit) > MaxPhoneDigits);

    /// <summary>
    /// The character rule is tested first and the length message is the fallback, so this text is
    /// only meaningful while HasPhoneNumberError is true: "12a" gives the digits-only message,
    /// sixteen digits give the length message.
    /// </summary>
    public string PhoneNumberErrorMessage =>
        !string.IsNullOrEmpty(PhoneNumber) && !PhoneCharRegex.IsMatch(PhoneNumber)
            ? "Phone number must contain digits only"
            : $"Phone number must not exceed {MaxPhoneDigits} digits";

    /// <summary>
    /// Same provider that seeds Holidays for the selected country.
    /// </summary>
    public IReadOnlyList<string> Countries => CountryHolidayProvider.SupportedCountries;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDepartmentNameError))]
    private string _departmentName = string.Empty;

    public bool HasDepartmentNameError =>
        _isDepartmentValidationTriggered && string.IsNullOrWhiteSpace(DepartmentName);

    [ObservableProperty]
    private string _departmentDescription = string.Empty;

    /// <summary>
    /// Set true just before the step increments and false before it decrements, so bindings can
    /// tell the direction of the step change.
    /// </summary>
    [ObservableProperty]
    private bool _isNavigatingForward = true;

    /// <summary>
    /// Ranges from 1 to 3 and changes only through PreviousStep and SaveAndContinue.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CompletionText))]
    [NotifyPropertyChangedFor(nameof(ShowFooterNavigation))]
    private int _currentStep = 1;

    /// <summary>
    /// Footer is hidden on the final step.
    /// </summary>
    public bool ShowFooterNavigation => CurrentStep < 3;

    /// <summary>
    /// Any step other than 1 or 2 reads as fully complete.
    /// </summary>
    public string CompletionText => CurrentStep switch
    {
        1 => "33% Complete",
        2 => "66% Complete",
        _ => "100% Complete"
    };

    /// <summary>
    /// Cleared whenever the company name, phone or department name changes and at the start of each
    /// Save and Continue.
    /// </summary>
    [ObservableProperty]
    private string _validationMessage = string.Empty;

    // ── Head of Department picker ────────────────────────────────────────
    public ObservableCollection<EmployeeItem> AllEmployees { get; } = [];
    /// <summary>
    /// Rebuilt wholesale by RefreshEmployeeFilter from the AllEmployees master list above, whose
    /// items are shared instances also used by the head picker and department member lists;
    /// duplicates are detected by reference or Id, so the same instance must be reused rather than
    /// copied.
    /// </summary>
    public ObservableCollection<EmployeeItem> FilteredEmployees { get; } = [];

    /// <summary>
    /// A head is required before AddDepartmentAsync will save; changing it refreshes the head error
    /// and display name.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDepartmentHeadError))]
    [NotifyPropertyChangedFor(nameof(DepartmentHeadDisplay))]
    private EmployeeItem? _selectedDepartmentHead;

    /// <summary>
    /// Computed, so the AllEmployees change handler in the constructor raises it manually.
    /// </summary>
    public bool HasAnyEmployees => AllEmployees.Count > 0;

    [ObservableProperty]
    private bool _isAddEmployeeFormVisible;

    [ObservableProperty]
    private string _employeeSearchQuery = string.Empty;

    [ObservableProperty]
    private string _newEmployeeName = string.Empty;

    [ObservableProperty]
    private string _newEmployeeTitle = string.Empty;

    [ObservableProperty]
    private bool _isHeadPickerOpen;

    [ObservableProperty]
    private string _headSearchQuery = string.Empty;

    /// <summary>
    /// Filled only while the head picker is open or its query changes, via RefreshHeadCandidates.
    /// </summary>
    public ObservableCollection<EmployeeItem> HeadCandidates { get; } = [];

    /// <summary>
    /// Shown only after validation has been triggered for the department form.
    /// </summary>
    public bool HasDepartmentHeadError =>
        _isDepartmentValidationTriggered && SelectedDepartmentHead is null;

    // ── Department planner selector ─────────────────────────────────────
    [ObservableProperty]
    private bool _isDeptSelectorOpen;

    /// <summary>
    /// Working member selection for the department form; in edit mode it starts as a copy of the
    /// department's Members, and PersistMembershipAsync syncs from this list instead of Members
    /// when that department is the one being edited.
    /// </summary>
    public ObservableCollection<EmployeeItem> NewDepartmentMembers { get; } = [];
    /// <summary>
    /// The constructor's change handler hooks each added department's Members so member edits
    /// refresh TotalMembersCount.
    /// </summary>
    public ObservableCollection<DepartmentItem> Departments { get; } = [];

    [ObservableProperty]
    private bool _isDepartmentFormExpanded;

    /// <summary>
    /// Null means the form creates a new department; non-null means saves update this department.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditingDepartment))]
    [NotifyPropertyChangedFor(nameof(DepartmentFormTitle))]
    [NotifyPropertyChangedFor(nameof(DepartmentSubmitButtonText))]
    private DepartmentItem? _editingDepartment;

    /// <summary>
    /// Guards AddDepartmentAsync against a second save while one is in flight.
    /// </summary>
    [ObservableProperty]
    private bool _isSavingDepartment;

    /// <summary>
    /// Blocks saving while fresh details for the department being edited are still loading, so
    /// stale form values are not written back.
    /// </summary>
    [ObservableProperty]
    private bool _isLoadingDepartmentDetails;

    /// <summary>
    /// Incremented by each EditDepartmentAsync and ClearDepartmentForm; detail loads capture it and
    /// discard their results if it has moved, e.g. editing A (session 1) then B (session 2) before
    /// A's load returns means A's data is ignored.
    /// </summary>
    private int _departmentEditSession;
    
    // ── Business schedule ───────────────────────────────────────────────
    public ObservableCollection<BusinessHourDay> BusinessHours { get; } =
    [
        new() { DayName = "Sunday",    IsOpen = true  },
        new() { DayName = "Monday",    IsOpen = true  },
        new() { DayName = "Tuesday",   IsOpen = true  },
        new() { DayName = "Wednesday", IsOpen = true  },
        new() { DayName = "Thursday",  IsOpen = true  },
        new() { DayName = "Friday",    IsOpen = false },
        new() { DayName = "Saturday",  IsOpen = false },
    ];

    /// <summary>
    /// SaveSchedule only closes the drawer; day settings already live in BusinessHours and are read
    /// at submission.
    /// </summary>
    [ObservableProperty] private bool _isScheduleDrawerOpen;
    [ObservableProperty] private bool _isWeeklyScheduleExpanded = true;
    [ObservableProperty] private bool _isHolidaysExpanded = true;

    // ── Holidays ────────────────────────────────────────────────────────
    public ObservableCollection<HolidayItem> Holidays { get; } = [];

    /// <summary>
    /// Inputs for the add-holiday form; AddHoliday requires both a non-blank name and a date.
    /// </summary>
    [ObservableProperty] private string _newHolidayName = string.Empty;
    [ObservableProperty] private DateTime? _newHolidayDate;
    /// <summary>
    /// The add-holiday form starts visible.
    /// </summary>
    [ObservableProperty] private bool _isAddHolidayFormVisible = true;

    // ── Submission ───────────────────────────────────────────────────────
    [ObservableProperty] private bool _isSubmitting;
    [ObservableProperty] private string _submitErrorMessage = string.Empty;

    /// <summary>
    /// Wires the change handlers, seeds holidays for the default country and starts the backend
    /// loads without awaiting them.
    /// </summary>
    public CompanySetupViewModel(
        ICompanySetupService companySetupService,
        INavigationService navigationService,
        INotificationService notifications,
        IEmployeeService employeeService,
        IDepartmentService departmentService,
        ISessionManager sessionManager,
        ITenantService tenantService)
    {
        _companySetupService = companySetupService;
        _navigationService = navigationService;
        _notifications = notifications;
        _employeeService = employeeService;
        _departmentService = departmentService;
        _sessionManager = sessionManager;
        _tenantService = tenantService;

        // Initial pass over the still-empty list; the handler below keeps the filter in step
        // afterwards.
        RefreshEmployeeFilter();
        // Any add or remove on AllEmployees refreshes the filter, the head candidates when the
        // picker is open, and HasAnyEmployees; helpers that add items while resolving heads and
        // members trigger this too.
        AllEmployees.CollectionChanged += (_, _) =>
        {
            RefreshEmployeeFilter();
            if (IsHeadPickerOpen) RefreshHeadCandidates();
            OnPropertyChanged(nameof(HasAnyEmployees));
        };

        // The two texts come from application resources through Res, so they are re-read after a
        // language switch.
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(DepartmentFormTitle));
            OnPropertyChanged(nameof(DepartmentSubmitButtonText));
        };

        // The generated OnSelectedCountryChanged does not run for the field's initial value, so
        // the default country's holidays are loaded here.
        foreach (var h in CountryHolidayProvider.GetHolidays(SelectedCountry))
            Holidays.Add(h);

        // Not awaited because a constructor cannot await; the wizard shows at once and fills in as
        // the loads finish.
        _ = InitializeWizardDataAsync();
        // For each newly added department, member changes are hooked to TotalMembersCount; counts
        // are re-raised on every add or remove.
        Departments.CollectionChanged += (_, args) =>
        {
            if (args.NewItems is not null)
            {
                foreach (DepartmentItem dept in args.NewItems)
                    dept.Members.CollectionChanged += (_, _) => OnPropertyChanged(nameof(TotalMembersCount));
            }

            OnPropertyChanged(nameof(DepartmentsTotalText));
            OnPropertyChanged(nameof(DepartmentsCount));
            OnPropertyChanged(nameof(TotalMembersCount));
        };
    }

    /// <summary>
    /// Leaves for the shell when setup is already complete; if that check throws, the wizard loads
    /// anyway. Employees load before departments so ResolveHeadFromDto finds managers among loaded
    /// employees by Id instead of creating duplicate items.
    /// </summary>
    private async Task InitializeWizardDataAsync()
    {
        try
        {
            if (await _sessionManager.IsCompanySetupCompleteAsync())
            {
                _navigationService.NavigateTo<ShellViewModel>();
                return;
            }
        }
        catch
        {
            // Backend unreachable — show the wizard with empty data.
        }

        await LoadEmployeesAsync();
        await LoadDepartmentsAsync();
        // Re-runs the filter on the UI thread once both loads have added their items.
        await System.Windows.Application.Current.Dispatcher.InvokeAsync(RefreshEmployeeFilter);
    }

    /// <summary>
    /// Editing a field clears the previous validation message.
    /// </summary>
    partial void OnCompanyNameChanged(string value) => ValidationMessage = string.Empty;
    partial void OnPhoneNumberChanged(string value) => ValidationMessage = string.Empty;

    /// <summary>
    /// Replaces the whole list with the provider's holidays for the new country, so holidays the
    /// user added manually are discarded.
    /// </summary>
    partial void OnSelectedCountryChanged(string value)
    {
        Holidays.Clear();
        foreach (var h in CountryHolidayProvider.GetHolidays(value))
            Holidays.Add(h);
    }

    partial void OnDepartmentNameChanged(string value) => ValidationMessage = string.Empty;

    /// <summary>
    /// Search filters live as the query changes.
    /// </summary>
    partial void OnEmployeeSearchQueryChanged(string value) => RefreshEmployeeFilter();

    /// <summary>
    /// Candidates refresh on opening only; closing leaves the list as it was.
    /// </summary>
    partial void OnIsHeadPickerOpenChanged(bool value)
    {
        if (value) RefreshHeadCandidates();
    }

    partial void OnHeadSearchQueryChanged(string value) => RefreshHeadCandidates();

    /// <summary>
    /// Keeps employees whose name or title contains the trimmed query, ignoring case; a blank query
    /// keeps everyone. E.g. "eng" matches the title "Engineering Lead".
    /// </summary>
    private void RefreshEmployeeFilter()
    {
        FilteredEmployees.Clear();
        var query = EmployeeSearchQuery.Trim();
        foreach (var employee in AllEmployees)
        {
            if (string.IsNullOrEmpty(query) ||
                employee.Name.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                employee.Title.Contains(query, StringComparison.OrdinalIgnoreCase))
            {
                FilteredEmployees.Add(employee);
            }
        }
    }

    /// <summary>
    /// Shows or hides the inline add-employee form.
    /// </summary>
    [RelayCommand]
    private void ToggleAddEmployeeForm() => IsAddEmployeeFormVisible = !IsAddEmployeeFormVisible;

    /// <summary>
    /// Creates a local-only employee with no Id; it becomes a backend record only when a department
    /// save runs EnsureEmployeePersistedAsync for it. Blank input is ignored and a blank title
    /// displays as a dash.
    /// </summary>
    [RelayCommand]
    private void AddEmployee()
    {
        var name = NewEmployeeName.Trim();
        if (string.IsNullOrWhiteSpace(name)) return;

        var title = string.IsNullOrWhiteSpace(NewEmployeeTitle) ? "—" : NewEmployeeTitle.Trim();
        // Index uses the count before this add, so colours cycle through the palette in order.
        var brushHex = _avatarPalette[AllEmployees.Count % _avatarPalette.Length];
        AllEmployees.Add(new EmployeeItem
        {
            Name = name,
            Title = title,
            Initials = InitialsOf(name),
            AvatarBrush = Brush(brushHex)
        });

        NewEmployeeName = string.Empty;
        NewEmployeeTitle = string.Empty;
        IsAddEmployeeFormVisible = false;
    }

    /// <summary>
    /// Title prefers JobLevel, then DepartmentName, then a dash. A null or empty reply or any
    /// exception leaves the list unchanged.
    /// </summary>
    private async Task LoadEmployeesAsync()
    {
        try
        {
            var employees = await _employeeService.GetEmployeesForSelectAsync();
            if (employees is null || employees.Count == 0) return;

            // AllEmployees is bound to the view, so additions are made on the UI dispatcher.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                foreach (var emp in employees)
                {
                    var title = !string.IsNullOrWhiteSpace(emp.JobLevel)
                        ? emp.JobLevel
                        : !string.IsNullOrWhiteSpace(emp.DepartmentName)
                            ? emp.DepartmentName!
                            : "—";

                    var initials = InitialsOf(emp.FullName);
                    // Count grows inside the loop, so successive employees take successive palette
                    // colours.
                    var brushHex = _avatarPalette[AllEmployees.Count % _avatarPalette.Length];

                    AllEmployees.Add(new EmployeeItem
                    {
                        Id = emp.Id,
                        Name = emp.FullName,
                        Title = title,
                        Initials = initials,
                        AvatarBrush = Brush(brushHex)
                    });
                }
            });
        }
        catch
        {
            // Backend not reachable yet — keep the picker empty.
        }
    }

    /// <summary>
    /// Prefers the full department list, which carries head, description and member count; if that
    /// is null or empty it falls back to the select list, which yields only Id, name and code.
    /// Departments already present by Id are skipped, and only the full-list path goes on to load
    /// members per department.
    /// </summary>
    private async Task LoadDepartmentsAsync()
    {
        try
        {
            var all = await _departmentService.GetAllDepartmentsAsync();
            if (all is null || all.Count == 0)
            {
                var select = await _departmentService.GetDepartmentsForSelectAsync();
                if (select is null || select.Count == 0) return;

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    foreach (var item in select)
                    {
                        if (Departments.Any(d => d.Id == item.Id))
                            continue;

                        Departments.Add(new DepartmentItem
                        {
                            Id = item.Id,
                            Name = item.Name,
                            Code = item.Code
                        });
                    }
                });
                return;
            }

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                foreach (var dto in all)
                {
                    if (Departments.Any(d => d.Id == dto.Id))
                        continue;

                    Departments.Add(new DepartmentItem
                    {
                        Id = dto.Id,
                        Name = dto.Name,
                        Code = dto.Code,
                        Description = dto.Description ?? string.Empty,
                        IsActive = dto.IsActive,
                        SortOrder = dto.SortOrder,
                        Head = ResolveHeadFromDto(dto),
                        ActiveMemberCount = dto.EmployeeCount
                    });
                }
            });

            // Load per-department membership once headers are in the UI.
            foreach (var dept in Departments.ToList().Where(d => d.Id.HasValue))
                _ = HydrateDepartmentMembersAsync(dept);
        }
        catch
        {
            // Ignore — user can still create departments manually.
        }
    }

    /// <summary>
    /// Reuses the AllEmployees item whose Id equals ManagerId so the head is the same instance as
    /// in the pickers; otherwise builds one from ManagerName and adds it to AllEmployees. Returns
    /// null when there is no manager Id, or no match and a blank name.
    /// </summary>
    private EmployeeItem? ResolveHeadFromDto(DepartmentDto dto)
    {
        if (dto.ManagerId is not { } managerId)
            return null;

        var existing = AllEmployees.FirstOrDefault(e => e.Id == managerId);
        if (existing is not null)
            return existing;

        if (string.IsNullOrWhiteSpace(dto.ManagerName))
            return null;

        // Colour follows the same count-based rotation as other new employees.
        var brushHex = _avatarPalette[AllEmployees.Count % _avatarPalette.Length];
        var head = new EmployeeItem
        {
            Id = dto.ManagerId,
            Name = dto.ManagerName,
            Title = "—",
            Initials = InitialsOf(dto.ManagerName!),
            AvatarBrush = Brush(brushHex)
        };

        AllEmployees.Add(head);
        return head;
    }

    /// <summary>
    /// Runs concurrently per department without being awaited. It skips a department the user is
    /// currently editing, since LoadDepartmentDetailsAsync owns that department's members and form
    /// copy. Otherwise it replaces Members and resets ActiveMemberCount from the DTO's
    /// EmployeeCount to the loaded count.
    /// </summary>
    private async Task HydrateDepartmentMembersAsync(DepartmentItem dept)
    {
        if (dept.Id is not { } id) return;

        try
        {
            var employees = await _departmentService.GetDepartmentEmployeesAsync(id);

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (dept.IsBeingEdited)
                    return;

                dept.Members.Clear();
                // A null reply is treated as empty, leaving the department with no members.
                foreach (var emp in employees ?? [])
                {
                    var item = ResolveOrCreateEmployeeItem(emp);
                    if (!dept.Members.Contains(item))
                        dept.Members.Add(item);
                }

                dept.ActiveMemberCount = dept.Members.Count;
                OnPropertyChanged(nameof(TotalMembersCount));
            });
        }
        catch
        {
            // Ignore — department still shows from API DTO.
        }
    }

    /// <summary>
    /// First letters of the first two space-separated words, uppercased: "mary ann smith" gives
    /// "MA", "Cher" gives "C", and a blank name gives "?".
    /// </summary>
    private static string InitialsOf(string name)
    {
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "?";
        var first = char.ToUpperInvariant(parts[0][0]);
        // The null character marks a single-word name so only one letter is returned.
        var second = parts.Length > 1 ? char.ToUpperInvariant(parts[1][0]) : '\0';
        return second == '\0' ? first.ToString() : $"{first}{second}";
    }

    /// <summary>
    /// Empty when no head is selected.
    /// </summary>
    public string DepartmentHeadDisplay => SelectedDepartmentHead?.Name ?? string.Empty;

    /// <summary>
    /// Same matching rule as RefreshEmployeeFilter, but driven by HeadSearchQuery.
    /// </summary>
    private void RefreshHeadCandidates()
    {
        HeadCandidates.Clear();
        var query = HeadSearchQuery.Trim();
        foreach (var employee in AllEmployees)
        {
            if (string.IsNullOrEmpty(query) ||
                employee.Name.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                employee.Title.Contains(query, StringComparison.OrdinalIgnoreCase))
            {
                HeadCandidates.Add(employee);
            }
        }
    }

    /// <summary>
    /// Clearing the query reruns RefreshHeadCandidates, so the next opening starts from the full
    /// list.
    /// </summary>
    [RelayCommand]
    private void SelectHead(EmployeeItem employee)
    {
        SelectedDepartmentHead = employee;
        IsHeadPickerOpen = false;
        HeadSearchQuery = string.Empty;
    }

    /// <summary>
    /// Awaits the edit, including its detail load, before expanding the form.
    /// </summary>
    [RelayCommand]
    private async Task SelectManagedDepartmentAsync(DepartmentItem dept)
    {
        IsDeptSelectorOpen = false;
        await EditDepartmentAsync(dept);
        IsDepartmentFormExpanded = true;
    }

    /// <summary>
    /// Resets the form to create mode, which also invalidates any pending detail load.
    /// </summary>
    [RelayCommand]
    private void StartNewDepartment()
    {
        IsDeptSelectorOpen = false;
        ClearDepartmentForm();
        IsDepartmentFormExpanded = true;
    }

    /// <summary>
    /// Opening in create mode wipes leftover input; opening in edit mode keeps the department's
    /// values.
    /// </summary>
    [RelayCommand]
    private void ToggleDepartmentForm()
    {
        IsDepartmentFormExpanded = !IsDepartmentFormExpanded;
        if (IsDepartmentFormExpanded && !IsEditingDepartment)
            ClearDepartmentForm();
    }

    [RelayCommand]
    private void ShowAddEmployeeForm() => IsAddEmployeeFormVisible = true;

    /// <summary>
    /// Only changes the form's selection; nothing is sent until the department is saved.
    /// </summary>
    [RelayCommand]
    private void AddMember(EmployeeItem employee)
    {
        if (!NewDepartmentMembers.Contains(employee))
            NewDepartmentMembers.Add(employee);
    }

    /// <summary>
    /// In create mode this is local only. In edit mode it also drops the member from the department
    /// and syncs at once if the department is saved; PersistMembershipAsync adds the head back into
    /// the synced list.
    /// </summary>
    [RelayCommand]
    private async Task RemoveNewMemberAsync(EmployeeItem employee)
    {
        NewDepartmentMembers.Remove(employee);

        if (EditingDepartment is not { } dept)
            return;

        dept.Members.Remove(employee);
        if (dept.Id is not { } departmentId)
            return;

        await PersistMembershipAsync(dept, departmentId);
    }

    /// <summary>
    /// Acts on the first department whose Members holds this instance and refuses to remove its
    /// head, since the head is always included in synced membership.
    /// </summary>
    [RelayCommand]
    private async Task RemoveDepartmentMemberAsync(EmployeeItem employee)
    {
        var dept = Departments.FirstOrDefault(d => d.Members.Contains(employee));
        if (dept is null)
            return;

        if (IsDepartmentHead(dept, employee))
        {
            _notifications.ShowError(
                "Department",
                "Cannot remove the department head. Change the head first, then remove this member.");
            return;
        }

        dept.Members.Remove(employee);
        if (EditingDepartment == dept)
            NewDepartmentMembers.Remove(employee);

        if (dept.Id is not { } departmentId)
            return;

        await PersistMembershipAsync(dept, departmentId);
    }

    /// <summary>
    /// Matches by identity or by equal non-null Ids; two unsaved items with the same name are not
    /// treated as the same person here.
    /// </summary>
    private static bool IsDepartmentHead(DepartmentItem dept, EmployeeItem employee)
    {
        if (dept.Head is null)
            return false;

        if (ReferenceEquals(dept.Head, employee))
            return true;

        return dept.Head.Id is not null && employee.Id is not null && dept.Head.Id == employee.Id;
    }

    /// <summary>
    /// Head is the department's own or, failing that, the form's selection, and is put first in the
    /// synced list. ActiveMemberCount is updated from local Members even when the sync reports
    /// errors; ApiException is not re-shown because a toast was already raised.
    /// </summary>
    private async Task PersistMembershipAsync(DepartmentItem dept, Guid departmentId)
    {
        var head = dept.Head ?? SelectedDepartmentHead;
        var selected = ReferenceEquals(EditingDepartment, dept)
            ? NewDepartmentMembers.ToList()
            : dept.Members.ToList();
        var members = head is null ? selected : BuildMemberListIncludingHead(head, selected);

        try
        {
            var errors = await SyncDepartmentMembersAsync(departmentId, members, head);
            dept.ActiveMemberCount = dept.Members.Count;
            OnPropertyChanged(nameof(TotalMembersCount));

            if (errors.Count > 0)
            {
                _notifications.ShowError(
                    "Department",
                    $"Could not update members: {string.Join("; ", errors)}");
            }
        }
        catch (ApiException)
        {
            // HttpClient interceptor already shows an error toast.
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Department", ex.Message);
        }
    }

    /// <summary>
    /// Gives "1 Department Total" or "3 Departments Total".
    /// </summary>
    public string DepartmentsTotalText => $"{Departments.Count} Department{(Departments.Count == 1 ? "" : "s")} Total";
    public int DepartmentsCount => Departments.Count;
    /// <summary>
    /// Sums ActiveMemberCount, which holds the DTO's EmployeeCount until member hydration replaces
    /// it with the loaded count.
    /// </summary>
    public int TotalMembersCount => Departments.Sum(d => d.ActiveMemberCount);

    public bool IsEditingDepartment => EditingDepartment is not null;

    /// <summary>
    /// Resource keys are looked up through Res, which falls back to the key itself.
    /// </summary>
    public string DepartmentFormTitle =>
        IsEditingDepartment ? Res("Dept_EditTitle") : Res("Dept_CreateEditTitle");

    public string DepartmentSubmitButtonText =>
        IsEditingDepartment ? Res("Dept_SaveChanges") : Res("Dept_Create");

    /// <summary>
    /// Starts a new session, fills the form from the cached department at once, marks only this
    /// department as edited and expanded, then, for a saved department, awaits a fresh detail load
    /// that may overwrite the form.
    /// </summary>
    [RelayCommand]
    private async Task EditDepartmentAsync(DepartmentItem dept)
    {
        var session = ++_departmentEditSession;
        // A previous session's load no longer clears this flag in its finally block, so it is
        // reset here before the new load sets it.
        IsLoadingDepartmentDetails = false;
        EditingDepartment = dept;
        DepartmentName = dept.Name;
        DepartmentDescription = dept.Description;
        SelectedDepartmentHead = dept.Head;

        NewDepartmentMembers.Clear();
        foreach (var m in dept.Members)
            NewDepartmentMembers.Add(m);

        foreach (var d in Departments)
        {
            d.IsBeingEdited = ReferenceEquals(d, dept);
            d.IsExpanded = false;
        }

        dept.IsExpanded = true;
        IsDepartmentFormExpanded = true;

        if (dept.Id is { } departmentId)
            await LoadDepartmentDetailsAsync(dept, departmentId, session);
    }

    /// <summary>
    /// Fetches details and members one after the other, then on the UI thread applies them only if
    /// this is still the current session and department. Both the department item and the form
    /// fields are overwritten, and members are rebuilt in both Members and NewDepartmentMembers.
    /// Any failure is reported as a toast.
    /// </summary>
    private async Task LoadDepartmentDetailsAsync(DepartmentItem dept, Guid departmentId, int session)
    {
        IsLoadingDepartmentDetails = true;
        try
        {
            var detail = await _departmentService.GetDepartmentByIdAsync(departmentId);
            var employees = await _departmentService.GetDepartmentEmployeesAsync(departmentId);

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (session != _departmentEditSession || !ReferenceEquals(EditingDepartment, dept))
                    return;

                if (detail is not null)
                {
                    dept.Name = detail.Name;
                    dept.Code = detail.Code;
                    dept.Description = detail.Description ?? string.Empty;
                    dept.IsActive = detail.IsActive;
                    dept.SortOrder = detail.SortOrder;
                    dept.Head = ResolveHeadFromDto(detail);

                    DepartmentName = dept.Name;
                    DepartmentDescription = dept.Description;
                    SelectedDepartmentHead = dept.Head;
                }

                dept.Members.Clear();
                NewDepartmentMembers.Clear();

                foreach (var emp in employees ?? [])
                {
                    var item = ResolveOrCreateEmployeeItem(emp);
                    if (!dept.Members.Contains(item))
                        dept.Members.Add(item);

                    if (!NewDepartmentMembers.Contains(item))
                        NewDepartmentMembers.Add(item);
                }

                OnPropertyChanged(nameof(TotalMembersCount));
            });
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Department", $"Could not load department members: {ex.Message}");
        }
        finally
        {
            // Only the current session clears the loading flag, so a stale load cannot unblock
            // saving for a newer one.
            if (session == _departmentEditSession)
                IsLoadingDepartmentDetails = false;
        }
    }

    /// <summary>
    /// Reuses the AllEmployees item with the same Id, otherwise creates one and adds it so later
    /// lookups find it. Title prefers PositionTitle, then DepartmentName, then a dash.
    /// </summary>
    private EmployeeItem ResolveOrCreateEmployeeItem(EmployeeListDto dto)
    {
        var existing = AllEmployees.FirstOrDefault(e => e.Id == dto.Id);
        if (existing is not null)
            return existing;

        var title = !string.IsNullOrWhiteSpace(dto.PositionTitle)
            ? dto.PositionTitle!
            : !string.IsNullOrWhiteSpace(dto.DepartmentName)
                ? dto.DepartmentName!
                : "—";

        var brushHex = _avatarPalette[AllEmployees.Count % _avatarPalette.Length];

        var item = new EmployeeItem
        {
            Id = dto.Id,
            Name = dto.FullName,
            Title = title,
            Initials = InitialsOf(dto.FullName),
            AvatarBrush = Brush(brushHex)
        };

        AllEmployees.Add(item);
        return item;
    }

    /// <summary>
    /// Turns on validation, then requires a name and a head, no save in flight and no detail load
    /// pending. Form values are captured before any await so edits made during the save do not leak
    /// in. The form is cleared after the create or update helper returns without throwing.
    /// </summary>
    [RelayCommand]
    private async Task AddDepartmentAsync()
    {
        _isDepartmentValidationTriggered = true;
        OnPropertyChanged(nameof(HasDepartmentNameError));
        OnPropertyChanged(nameof(HasDepartmentHeadError));

        if (string.IsNullOrWhiteSpace(DepartmentName)) return;
        if (SelectedDepartmentHead is null) return;
        // These guards come after validation so the error hints still appear on a blocked attempt.
        if (IsSavingDepartment) return;
        if (IsLoadingDepartmentDetails) return;

        var head = SelectedDepartmentHead;
        var selectedMembers = NewDepartmentMembers.ToList();
        var name = DepartmentName.Trim();
        var description = string.IsNullOrWhiteSpace(DepartmentDescription)
            ? null
            : DepartmentDescription.Trim();
        var editing = EditingDepartment;

        IsSavingDepartment = true;
        try
        {
            if (editing is not null)
                await SaveExistingDepartmentAsync(editing, name, description, head, selectedMembers);
            else
                await CreateNewDepartmentAsync(name, description, head, selectedMembers);

            ClearDepartmentForm();
        }
        catch (ApiException)
        {
            // HttpClient interceptor already shows an error toast.
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Department", ex.Message);
        }
        finally
        {
            IsSavingDepartment = false;
        }
    }

    /// <summary>
    /// Creates the department, then syncs members, which creates any unsaved people under the new
    /// department Id. Because the head is first in the member list, it has an Id by the time the
    /// manager update runs, unless its creation failed. The local item is built from the selected
    /// head and members rather than the server reply.
    /// </summary>
    private async Task CreateNewDepartmentAsync(
        string name,
        string? description,
        EmployeeItem head,
        IReadOnlyList<EmployeeItem> selectedMembers)
    {
        var members = BuildMemberListIncludingHead(head, selectedMembers);
        // Code is derived from the name; see GenerateDepartmentCode.
        var code = GenerateDepartmentCode(name);
        var createDto = new CreateDepartmentDto(
            name,
            code,
            description,
            null,
            null,
            Departments.Count,
            null);

        var created = await _departmentService.CreateDepartmentAsync(createDto);
        if (created is null)
        {
            _notifications.ShowError("Department", "Failed to create department.");
            return;
        }

        var syncErrors = await SyncDepartmentMembersAsync(created.Id, members, head);

        // Without an Id the head cannot be set as manager, and the create reply stands.
        if (head.Id is { } headId)
        {
            var updateDto = new UpdateDepartmentDto(
                created.Id,
                created.Name,
                created.Code,
                created.Description,
                null,
                headId,
                created.IsActive,
                created.SortOrder,
                null);

            var updated = await _departmentService.UpdateDepartmentAsync(updateDto);
            if (updated is not null)
                created = updated;
        }

        // Other departments collapse so only the new one shows expanded.
        var item = new DepartmentItem
        {
            Id = created.Id,
            Name = created.Name,
            Code = created.Code,
            Description = created.Description ?? string.Empty,
            IsActive = created.IsActive,
            SortOrder = created.SortOrder,
            Head = head,
            IsExpanded = true
        };
        foreach (var member in members)
            item.Members.Add(member);
        item.ActiveMemberCount = item.Members.Count;

        foreach (var d in Departments)
            d.IsExpanded = false;

        Departments.Add(item);

        if (syncErrors.Count > 0)
        {
            _notifications.ShowError(
                "Department Partially Saved",
                $"\"{created.Name}\" was created, but some members could not be assigned: {string.Join("; ", syncErrors)}");
        }
        else
        {
            _notifications.ShowSuccess(
                "Department Created",
                $"\"{created.Name}\" has been saved with {members.Count} member(s).");
        }
    }

    /// <summary>
    /// Falls back to creation when the department has no Id. Otherwise the head is persisted first
    /// so head.Id is available for the update, then membership is synced, then the department is
    /// updated. If the update returns null, the backend membership is already changed but the local
    /// item is left untouched.
    /// </summary>
    private async Task SaveExistingDepartmentAsync(
        DepartmentItem dept,
        string name,
        string? description,
        EmployeeItem head,
        IReadOnlyList<EmployeeItem> selectedMembers)
    {
        if (dept.Id is not { } departmentId)
        {
            await CreateNewDepartmentAsync(name, description, head, selectedMembers);
            return;
        }

        var members = BuildMemberListIncludingHead(head, selectedMembers);

        await EnsureEmployeePersistedAsync(head, dept.Id, isDepartmentHead: true);
        var syncErrors = await SyncDepartmentMembersAsync(departmentId, members, head);

        var updateDto = new UpdateDepartmentDto(
            dept.Id.Value,
            name,
            string.IsNullOrWhiteSpace(dept.Code) ? GenerateDepartmentCode(name) : dept.Code,
            description,
            null,
            head.Id,
            dept.IsActive,
            dept.SortOrder,
            null);

        var updated = await _departmentService.UpdateDepartmentAsync(updateDto);
        if (updated is null)
        {
            _notifications.ShowError("Department", "Failed to update department.");
            return;
        }

        dept.Name = updated.Name;
        dept.Code = updated.Code;
        dept.Description = updated.Description ?? string.Empty;
        dept.IsActive = updated.IsActive;
        dept.SortOrder = updated.SortOrder;
        dept.Head = head;
        // Local members are replaced with the list that was synced, head included.
        dept.Members.Clear();
        foreach (var member in members)
            dept.Members.Add(member);
        dept.ActiveMemberCount = dept.Members.Count;
        OnPropertyChanged(nameof(TotalMembersCount));

        if (syncErrors.Count > 0)
        {
            _notifications.ShowError(
                "Department Partially Saved",
                $"\"{updated.Name}\" was updated, but some members could not be assigned: {string.Join("; ", syncErrors)}");
        }
        else
        {
            _notifications.ShowSuccess(
                "Department Updated",
                $"\"{updated.Name}\" has been saved with {members.Count} member(s).");
        }
    }

    /// <summary>
    /// Builds the synced member list with the head first and duplicates dropped by reference, equal
    /// Id, or, for two unsaved items, equal name ignoring case. E.g. head Ali (Id X) with selection
    /// [Ali (Id X, other instance), Sara (no Id), sara (no Id)] gives [Ali, Sara].
    /// </summary>
    private static List<EmployeeItem> BuildMemberListIncludingHead(
        EmployeeItem head,
        IEnumerable<EmployeeItem> selectedMembers)
    {
        var members = new List<EmployeeItem>();

        void AddUnique(EmployeeItem emp)
        {
            if (members.Any(m =>
                    ReferenceEquals(m, emp) ||
                    (m.Id is { } mid && mid == emp.Id) ||
                    (m.Id is null && emp.Id is null && string.Equals(m.Name, emp.Name, StringComparison.OrdinalIgnoreCase))))
            {
                return;
            }

            members.Add(emp);
        }

        AddUnique(head);
        foreach (var member in selectedMembers)
            AddUnique(member);

        return members;
    }

    /// <summary>
    /// Replaces department membership in the backend (source of truth).
    /// </summary>
    private async Task<List<string>> SyncDepartmentMembersAsync(
        Guid departmentId,
        IReadOnlyList<EmployeeItem> members,
        EmployeeItem? head = null)
    {
        // Errors are collected as text instead of thrown, so one member failing to persist does
        // not stop the others from being synced.
        var errors = new List<string>();
        var employeeIds = new List<Guid>();

        foreach (var member in members)
        {
            try
            {
                // Head status is passed on so a newly created head gets the department-head job
                // level.
                var isHead = head is not null && (
                    ReferenceEquals(member, head) ||
                    (member.Id is not null && head.Id is not null && member.Id == head.Id));

                var id = await EnsureEmployeePersistedAsync(member, departmentId, isHead);
                if (id is null)
                {
                    errors.Add($"{member.Name}: could not create employee");
                    continue;
                }

                employeeIds.Add(id.Value);
            }
            catch (Exception ex)
            {
                errors.Add($"{member.Name}: {ex.Message}");
            }
        }

        // With no ids the sync call is still made with the empty list, so the backend receives an
        // empty membership.
        if (employeeIds.Count == 0)
        {
            try
            {
                var empty = await _departmentService.SyncDepartmentMembersAsync(departmentId, employeeIds);
                if (empty is null)
                    errors.Add("Membership sync returned no data");
            }
            catch (Exception ex)
            {
                errors.Add($"Membership sync failed: {ex.Message}");
            }

            return errors;
        }

        try
        {
            var syncedEmployees = await _departmentService.SyncDepartmentMembersAsync(departmentId, employeeIds);
            if (syncedEmployees is null)
            {
                errors.Add("Membership sync returned no data");
                return errors;
            }

            // Any requested Id missing from the reply is reported as not assigned.
            var syncedIds = syncedEmployees.Select(e => e.Id).ToHashSet();
            foreach (var id in employeeIds.Where(id => !syncedIds.Contains(id)))
                errors.Add($"Employee {id} was not assigned");
        }
        catch (Exception ex)
        {
            errors.Add($"Membership sync failed: {ex.Message}");
        }

        return errors;
    }

    /// <summary>
    /// Creates a minimal employee record when the person is not in the backend directory yet.
    /// </summary>
    private async Task<Guid?> EnsureEmployeePersistedAsync(
        EmployeeItem employee,
        Guid? departmentId,
        bool isDepartmentHead = false)
    {
        // Guid.Empty is treated as unsaved. A new record gets a split name, a generated address,
        // today's date, Active and Permanent status, the department Id and, for a head, the
        // minimum department-head job level. On success the Id is written back onto the item, so
        // later saves and lookups reuse it.
        if (employee.Id is { } existingId && existingId != Guid.Empty)
            return existingId;

        var (firstName, lastName) = SplitFullName(employee.Name);
        var email = GenerateSetupEmail(employee.Name);

        var createDto = new CreateEmployeeDto(
            firstName, lastName, email,
            null, null, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null, null, null,
            DateOnly.FromDateTime(DateTime.Today), null,
            EmploymentStatus.Active, EmploymentType.Permanent,
            null, null, null, null, null, null, null,
            departmentId, null,
            isDepartmentHead ? JobLevelList.MinimumDepartmentHeadLevel : null,
            null, null, null,
            null, null, null, null, null, null, null, null, null, null,
            false, null, null);

        var created = await _employeeService.CreateEmployeeAsync(createDto);
        if (created is null)
        {
            _notifications.ShowError("Employee", $"Failed to create employee \"{employee.Name}\".");
            return null;
        }

        employee.Id = created.Id;
        return created.Id;
    }

    /// <summary>
    /// "Mary Ann Smith" gives ("Mary", "Ann Smith"), "Cher" gives ("Cher", "."), and a blank name
    /// gives ("Employee", "User").
    /// </summary>
    private static (string FirstName, string LastName) SplitFullName(string fullName)
    {
        var parts = fullName.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return ("Employee", "User");

        if (parts.Length == 1)
            return (parts[0], ".");

        return (parts[0], string.Join(' ', parts.Skip(1)));
    }

    /// <summary>
    /// Lowercases the name, turns each run of characters outside a-z and 0-9 into one dot, trims
    /// dots, and appends six random hex characters so repeated names get distinct addresses; "Ana
    /// María" becomes "ana.mar.a" plus the suffix.
    /// </summary>
    private static string GenerateSetupEmail(string fullName)
    {
        var slug = Regex.Replace(fullName.Trim().ToLowerInvariant(), @"[^a-z0-9]+", ".");
        slug = slug.Trim('.');
        if (string.IsNullOrEmpty(slug))
            slug = "employee";

        return $"{slug}.{Guid.NewGuid().ToString("N")[..6]}@company.local";
    }

    /// <summary>
    /// Multi-word names take the first letter of up to four words ("Human Resources" gives "HR");
    /// single words take their first three letters ("Legal" gives "LEG"), or the whole name if
    /// shorter ("IT").
    /// </summary>
    private static string GenerateDepartmentCode(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "DEPT";

        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2)
            return string.Concat(parts.Take(4).Select(w => char.ToUpperInvariant(w[0])));

        return name.Length < 3 ? name.ToUpperInvariant() : name[..3].ToUpperInvariant();
    }

    /// <summary>
    /// Bumping the session makes any pending detail load discard its result; the error properties
    /// are raised because the trigger flag is a plain field.
    /// </summary>
    [RelayCommand]
    private void ClearDepartmentForm()
    {
        _departmentEditSession++;
        IsLoadingDepartmentDetails = false;
        _isDepartmentValidationTriggered = false;
        DepartmentName = string.Empty;
        DepartmentDescription = string.Empty;
        SelectedDepartmentHead = null;
        HeadSearchQuery = string.Empty;
        NewDepartmentMembers.Clear();
        EditingDepartment = null;
        foreach (var d in Departments)
            d.IsBeingEdited = false;
        OnPropertyChanged(nameof(HasDepartmentNameError));
        OnPropertyChanged(nameof(HasDepartmentHeadError));
    }

    /// <summary>
    /// A department without an Id is only removed locally; for a saved one, a failed or rejected
    /// delete leaves the list unchanged. It is removed from the list before the form is cleared.
    /// </summary>
    [RelayCommand]
    private async Task RemoveDepartmentAsync(DepartmentItem dept)
    {
        if (dept.Id is { } id)
        {
            try
            {
                var ok = await _departmentService.DeleteDepartmentAsync(id);
                if (!ok)
                {
                    _notifications.ShowError("Department", $"Failed to delete \"{dept.Name}\".");
                    return;
                }
            }
            catch (ApiException)
            {
                return;
            }
            catch (Exception ex)
            {
                _notifications.ShowError("Department", ex.Message);
                return;
            }
        }

        Departments.Remove(dept);

        if (EditingDepartment == dept)
            ClearDepartmentForm();

        OnPropertyChanged(nameof(DepartmentsCount));
        OnPropertyChanged(nameof(DepartmentsTotalText));
        OnPropertyChanged(nameof(TotalMembersCount));

        _notifications.ShowSuccess("Department Deleted", $"\"{dept.Name}\" has been removed.");
    }

    /// <summary>
    /// Drawer open and close commands; SaveSchedule also just closes it.
    /// </summary>
    [RelayCommand]
    private void OpenScheduleDrawer() => IsScheduleDrawerOpen = true;

    [RelayCommand]
    private void CloseScheduleDrawer() => IsScheduleDrawerOpen = false;

    [RelayCommand]
    private void SaveSchedule() => IsScheduleDrawerOpen = false;

    /// <summary>
    /// Collapse toggles for the schedule drawer sections.
    /// </summary>
    [RelayCommand]
    private void ToggleWeeklySchedule() => IsWeeklyScheduleExpanded = !IsWeeklyScheduleExpanded;

    [RelayCommand]
    private void ToggleHolidays() => IsHolidaysExpanded = !IsHolidaysExpanded;

    [RelayCommand]
    private void ToggleAddHolidayForm() => IsAddHolidayFormVisible = !IsAddHolidayFormVisible;

    /// <summary>
    /// Adds the holiday with its name as typed, then empties the inputs for the next entry.
    /// </summary>
    [RelayCommand]
    private void AddHoliday()
    {
        if (string.IsNullOrWhiteSpace(NewHolidayName) || NewHolidayDate is null) return;
        Holidays.Add(new HolidayItem { Name = NewHolidayName, Date = NewHolidayDate.Value });
        NewHolidayName = string.Empty;
        NewHolidayDate = null;
    }

    /// <summary>
    /// Removes the given instance from the list.
    /// </summary>
    [RelayCommand]
    private void RemoveHoliday(HolidayItem holiday) => Holidays.Remove(holiday);

    /// <summary>
    /// Never goes below step 1.
    /// </summary>
    [RelayCommand]
    private void PreviousStep()
    {
        if (CurrentStep > 1)
        {
            IsNavigatingForward = false;
            CurrentStep--;
        }
    }

    /// <summary>
    /// Tenant is cleared before logout, and navigation sits in finally so the user reaches login
    /// even if logout throws.
    /// </summary>
    [RelayCommand]
    private async Task LogoutFromSetupAsync()
    {
        try
        {
            _tenantService.ClearCurrentTenant();
            await _sessionManager.LogoutAsync();
        }
        catch
        {
            // Backend unreachable — navigate to login anyway so the user is not stuck.
        }
        finally
        {
            _navigationService.NavigateTo<ShellLoginViewModel>();
        }
    }

    /// <summary>
    /// Step 1 checks the name before the phone, so only one message shows. Step 2 requires at least
    /// one department already in the list, not a filled form. Steps never exceed 3.
    /// </summary>
    [RelayCommand]
    private void SaveAndContinue()
    {
        ValidationMessage = string.Empty;

        if (CurrentStep == 1)
        {
            _isCompanyProfileValidationTriggered = true;
            OnPropertyChanged(nameof(HasCompanyNameError));
        }

        if (CurrentStep == 1 && HasCompanyNameError)
        {
            ValidationMessage = "Company name is required.";
            return;
        }

        if (CurrentStep == 1 && HasPhoneNumberError)
        {
            ValidationMessage = PhoneNumberErrorMessage;
            return;
        }

        if (CurrentStep == 2 && Departments.Count == 0)
        {
            _isDepartmentValidationTriggered = true;
            OnPropertyChanged(nameof(HasDepartmentNameError));
            OnPropertyChanged(nameof(HasDepartmentHeadError));
            ValidationMessage = "Please fill in the department form and click Create Department to continue.";
            return;
        }

        if (CurrentStep < 3)
        {
            IsNavigatingForward = true;
            CurrentStep++;

            // Counts are re-raised on arrival at step 3 so the summary shows current totals.
            if (CurrentStep == 3)
            {
                OnPropertyChanged(nameof(DepartmentsCount));
                OnPropertyChanged(nameof(TotalMembersCount));
            }
        }
    }

    /// <summary>
    /// A blank phone is sent as null. On success it navigates to the shell and then broadcasts
    /// WelcomeMessage; a failure result or exception becomes an error toast.
    /// </summary>
    [RelayCommand]
    private async Task LaunchDashboardAsync()
    {
        IsSubmitting = true;
        SubmitErrorMessage = string.Empty;

        try
        {
            var result = await _companySetupService.SubmitSetupAsync(
                companyName: CompanyName,
                phone: string.IsNullOrWhiteSpace(PhoneNumber) ? null : PhoneNumber,
                country: SelectedCountry,
                businessHours: BusinessHours,
                departments: Departments,
                holidays: Holidays);

            if (result.Success)
            {
                _navigationService.NavigateTo<ShellViewModel>();
                WeakReferenceMessenger.Default.Send(new WelcomeMessage());
            }
            else
            {
                _notifications.ShowError("Company Setup", result.ErrorMessage ?? "Setup failed. Please try again.");
            }
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Company Setup", $"An error occurred: {ex.Message}");
        }
        finally
        {
            IsSubmitting = false;
        }
    }

    /// <summary>
    /// Goes to the shell and broadcasts WelcomeMessage without submitting anything.
    /// </summary>
    [RelayCommand]
    private void GoToDashboard()
    {
        _navigationService.NavigateTo<ShellViewModel>();
        WeakReferenceMessenger.Default.Send(new WelcomeMessage());
    }

    // ── Shared helpers ────────────────────────────────────────────────────
    private static SolidColorBrush Brush(string hex) =>
        new((Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// A missing or non-string resource falls back to the key itself.
    /// </summary>
    private static string Res(string key) =>
        System.Windows.Application.Current.Resources[key] as string ?? key;
}
