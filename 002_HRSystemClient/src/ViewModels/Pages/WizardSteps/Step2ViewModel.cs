/*
 * Holds the second wizard step's job, salary and contract fields and loads the dropdown lookups
 * behind them. The department list is loaded first, then the positions and managers for the
 * selected department. Each kind of load raises its own version counter, and a load drops its
 * results if a newer load of the same kind started meanwhile. Most list updates are marshalled
 * onto the WPF dispatcher. Choosing a department reloads positions and managers, unless a lookup
 * refresh is restoring the earlier selection. Contract type and work location each exist as a
 * string and as a LocalizedOption, and paired change handlers sharing one guard flag keep the two
 * in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels.Pages.WizardSteps;

public partial class Step2ViewModel : BaseViewModel
{
    private readonly IEmployeeService _employeeService;
    private readonly INotificationService _notifications;
    /// <summary>
    /// Each load increments its counter and captures the new number; after every await it compares
    /// that number again and stops if a later call has moved it on.
    /// </summary>
    private int _lookupsVersion;
    private int _positionsVersion;
    private int _managersVersion;
    /// <summary>
    /// Set while LoadLookupsAsync restores the department, so OnSelectedDepartmentItemChanged
    /// starts no loads of its own; LoadLookupsAsync then loads positions and managers itself,
    /// passing the preserved position id.
    /// </summary>
    private bool _suppressDepartmentChange;

    [ObservableProperty] private string _employeeId = string.Empty;

    [ObservableProperty]
    private DepartmentSelectDto? _selectedDepartmentItem;

    [ObservableProperty]
    private PositionSelectDto? _selectedPositionItem;

    public ObservableCollection<DepartmentSelectDto> DepartmentOptions { get; } = new();
    public ObservableCollection<PositionSelectDto> PositionOptions { get; } = new();
    [ObservableProperty] private string _selectedJobLevel = string.Empty;
    [ObservableProperty] private string _workHours = string.Empty;
    /// <summary>
    /// Stores a manager's FullName, matching an entry in Managers, and each manager reload clears
    /// it.
    /// </summary>
    [ObservableProperty] private string _directManager = string.Empty;
    public ObservableCollection<string> Managers { get; } = new();

    // Step2 salary/contract fields
    [ObservableProperty] private string _baseSalary = string.Empty;
    /// <summary>
    /// Starts on the first PayFrequencies value, and Reset restores this same value.
    /// </summary>
    [ObservableProperty] private string _selectedPayFrequency = "Monthly";
    [ObservableProperty] private string _contractStartDate = string.Empty;
    [ObservableProperty] private string _contractEndDate = string.Empty;
    [ObservableProperty] private string _selectedContractType = string.Empty;
    [ObservableProperty] private LocalizedOption? _selectedContractTypeOption;
    [ObservableProperty] private string _selectedProbationPeriod = "None";
    [ObservableProperty] private string? _selectedWorkLocation;
    [ObservableProperty] private LocalizedOption? _selectedWorkLocationOption;
    /// <summary>
    /// One flag guards both string/option pairs, so an update made inside one handler does not echo
    /// back through its partner.
    /// </summary>
    private bool _syncingOptions;

    [ObservableProperty] private bool _isAddingNewJobTitle;
    [ObservableProperty] private string _newJobTitleText = string.Empty;

    public IReadOnlyList<LocalizedOption> PayFrequencies { get; } = new[]
    {
        new LocalizedOption("Monthly", "Wiz_PayFreq_Monthly"),
        new LocalizedOption("Bi-Monthly", "Wiz_PayFreq_BiMonthly"),
        new LocalizedOption("Weekly", "Wiz_PayFreq_Weekly"),
        new LocalizedOption("Bi-Weekly", "Wiz_PayFreq_BiWeekly"),
        new LocalizedOption("Annually", "Wiz_PayFreq_Annually")
    };

    public IReadOnlyList<LocalizedOption> ContractTypeOptions { get; } = new[]
    {
        new LocalizedOption("Full-time", "EmpType_FullTime"),
        new LocalizedOption("Part-time", "EmpType_PartTime"),
        new LocalizedOption("Contract", "EmpType_Contract"),
        new LocalizedOption("Freelance", "EmpType_Freelance"),
        new LocalizedOption("Internship", "EmpType_Internship")
    };

    public IReadOnlyList<LocalizedOption> ProbationPeriods { get; } = new[]
    {
        new LocalizedOption("None", "Wiz_Prob_None"),
        new LocalizedOption("1 Month", "Wiz_Prob_1Month"),
        new LocalizedOption("3 Months", "Wiz_Prob_3Months"),
        new LocalizedOption("6 Months", "Wiz_Prob_6Months"),
        new LocalizedOption("1 Year", "Wiz_Prob_1Year")
    };

    public IReadOnlyList<LocalizedOption> WorkLocationOptions { get; } = new[]
    {
        new LocalizedOption("On-site", "WorkLoc_OnSite"),
        new LocalizedOption("Remote", "WorkLoc_Remote"),
        new LocalizedOption("Hybrid", "WorkLoc_Hybrid"),
        new LocalizedOption("Field Work", "WorkLoc_FieldWork")
    };

    public Step2ViewModel(IEmployeeService employeeService, INotificationService notifications)
    {
        _employeeService = employeeService;
        _notifications = notifications;
        // HasManagers is computed, so any change to the collection must re-raise it for bindings.
        Managers.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasManagers));
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            foreach (var o in PayFrequencies) o.RefreshDisplay();
            foreach (var o in ProbationPeriods) o.RefreshDisplay();
            foreach (var o in ContractTypeOptions) o.RefreshDisplay();
            foreach (var o in WorkLocationOptions) o.RefreshDisplay();
        };
    }

    public override string Title    => Res("Wiz_Step2_Title");
    public override string Subtitle => Res("Wiz_Step2_SubtitleVM");
    public override string HelpText => Res("Wiz_Step2_Help");

    /// <summary>
    /// Has no initializer, so it stays null until LoadManagersForDepartmentAsync first assigns it.
    /// </summary>
    public IReadOnlyList<EmployeeSelectDto> ManagersForSelect { get; private set; }

    public bool HasManagers => Managers.Count > 0;

    public IReadOnlyList<PositionSelectDto> PositionsForSelect => PositionOptions;

    public IReadOnlyList<string> JobLevels => JobLevelList.All;

    private async Task LoadLookupsAsync()
    {
        // The version and current selections are captured before any await, so the earlier choices
        // can be found again in the freshly rebuilt lists.
        var version = ++_lookupsVersion;
        var selectedDeptId = SelectedDepartmentItem?.Id;
        var selectedPosId = SelectedPositionItem?.Id;
        var selectedManager = DirectManager;
        try
        {
            var depts = await _employeeService.GetDepartmentsForSelectAsync();

            string? nextCode = null;
            // A failure to fetch the next employee code is swallowed, and the departments still
            // load with nextCode left null.
            try
            {
                var result = await _employeeService.GetNextEmployeeCodeAsync();
                nextCode = result;
            }
            catch { }

            // Checked before dispatching and again inside the dispatched call, because another
            // refresh may start while this one is queued.
            if (version != _lookupsVersion) return;

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (version != _lookupsVersion) return;
                DepartmentOptions.Clear();
                foreach (var d in depts ?? new List<DepartmentSelectDto>())
                    DepartmentOptions.Add(d);

                _suppressDepartmentChange = true;
                try
                {
                    // The lookup is by Id because the rebuilt list holds new DTO instances; if the
                    // old department is gone, the selection becomes null.
                    SelectedDepartmentItem = selectedDeptId is { } id
                        ? DepartmentOptions.FirstOrDefault(d => d.Id == id)
                        : null;
                }
                finally
                {
                    _suppressDepartmentChange = false;
                }

                // Fills the code only when the field is blank, so a typed or already assigned id
                // is kept.
                if (!string.IsNullOrWhiteSpace(nextCode) && string.IsNullOrWhiteSpace(EmployeeId))
                    EmployeeId = nextCode!;
            });

            if (version != _lookupsVersion) return;

            // The department change was suppressed above, so the dependent lists are loaded here;
            // the manager load clears DirectManager, so the saved name is restored afterwards, but
            // only if it is still in the new list.
            if (SelectedDepartmentItem is not null)
            {
                await LoadPositionsForDepartmentAsync(SelectedDepartmentItem.Id, selectedPosId);
                await LoadManagersForDepartmentAsync(SelectedDepartmentItem.Id);
                if (version == _lookupsVersion && !string.IsNullOrEmpty(selectedManager) && Managers.Contains(selectedManager))
                    DirectManager = selectedManager;
            }
            else
            {
                await LoadPositionsForDepartmentAsync(null, null);
            }
        }
        catch
        {
            // A failed department fetch leaves an empty department list, unless a newer refresh
            // has already taken over.
            if (version != _lookupsVersion) return;
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                DepartmentOptions.Clear();
            });
        }
    }

    /// <summary>
    /// Clears Managers and DirectManager on the calling thread before anything is awaited. It then
    /// keeps employees whose JobLevel is null or appears in JobLevelList.ManagerLevels (compared
    /// case-insensitively), sorts them by FullName, and publishes both the DTO list and the names.
    /// </summary>
    private async Task LoadManagersForDepartmentAsync(Guid? departmentId)
    {
        var version = ++_managersVersion;
        Managers.Clear();
        DirectManager = "";

        // A null id and Guid.Empty both mean that no department is chosen.
        if (departmentId == null || departmentId == Guid.Empty)
        {
            ManagersForSelect = Array.Empty<EmployeeSelectDto>();
            OnPropertyChanged(nameof(ManagersForSelect));
            return;
        }

        try
        {
            var employees = await _employeeService.GetEmployeesForSelectByDepartmentAsync(departmentId.Value);

            var eligibleManagers = (employees ?? new List<EmployeeSelectDto>())
                .Where(m => m.JobLevel == null
                    || JobLevelList.ManagerLevels.Contains(m.JobLevel, StringComparer.OrdinalIgnoreCase))
                .OrderBy(m => m.FullName)
                .ToList();

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (version != _managersVersion) return;
                ManagersForSelect = eligibleManagers;
                Managers.Clear();
                foreach (var m in eligibleManagers)
                    Managers.Add(m.FullName);
                OnPropertyChanged(nameof(ManagersForSelect));
            });
        }
        catch
        {
            // On failure both lists become empty; the Managers collection was already cleared at
            // the start of the call.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (version != _managersVersion) return;
                ManagersForSelect = Array.Empty<EmployeeSelectDto>();
                Managers.Clear();
                OnPropertyChanged(nameof(ManagersForSelect));
            });
        }
    }

    /// <summary>
    /// Rebuilds PositionOptions for a department and re-selects a position by Id when it can.
    /// </summary>
    private async Task LoadPositionsForDepartmentAsync(Guid? departmentId, Guid? preferredPositionId = default)
    {
        var version = ++_positionsVersion;
        // The preferred id takes precedence over the current selection. For example, a department
        // change passes none, so the current position survives only if the new department's list
        // contains the same Id; otherwise it becomes null.
        var positionIdToRestore = preferredPositionId ?? SelectedPositionItem?.Id;

        if (departmentId is null || departmentId.Value == Guid.Empty)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (version != _positionsVersion) return;
                PositionOptions.Clear();
                SelectedPositionItem = null;
            });
            return;
        }

        try
        {
            var positions = await _employeeService.GetPositionsByDepartmentAsync(departmentId.Value);
            // Skips the dispatch entirely if a newer position load started during the fetch.
            if (version != _positionsVersion) return;

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (version != _positionsVersion) return;
                PositionOptions.Clear();
                foreach (var p in positions ?? new List<PositionSelectDto>())
                    PositionOptions.Add(p);
                SelectedPositionItem = positionIdToRestore is { } posId
                    ? PositionOptions.FirstOrDefault(p => p.Id == posId)
                    : null;
            });
        }
        catch
        {
            if (version != _positionsVersion) return;
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (version != _positionsVersion) return;
                PositionOptions.Clear();
                SelectedPositionItem = null;
            });
        }
    }

    /// <summary>
    /// Catches any exception from LoadLookupsAsync, so awaiting callers never see a failure.
    /// </summary>
    public async Task RefreshLookupsAsync()
    {
        try { await LoadLookupsAsync(); }
        catch { }
    }

    [RelayCommand]
    private void StartAddNewJobTitle()
    {
        // Positions belong to a department, so the inline editor opens only once a department is
        // selected.
        if (SelectedDepartmentItem is null)
        {
            _notifications.ShowWarning("Job Title", "Select a department first, then add a job title.");
            return;
        }
        NewJobTitleText = string.Empty;
        IsAddingNewJobTitle = true;
    }

    [RelayCommand]
    private void CancelAddNewJobTitle()
    {
        NewJobTitleText = string.Empty;
        IsAddingNewJobTitle = false;
    }

    [RelayCommand]
    private async Task ConfirmAddNewJobTitle()
    {
        var title = NewJobTitleText.Trim();
        // Blank or whitespace-only input does nothing, and the editor stays open.
        if (string.IsNullOrEmpty(title)) return;
        var deptId = SelectedDepartmentItem?.Id;
        // The department may have been cleared while the editor was open.
        if (deptId is null)
        {
            IsAddingNewJobTitle = false;
            _notifications.ShowWarning("Job Title", "Select a department first, then add a job title.");
            return;
        }
        try
        {
            // A null result adds nothing and shows no message, but the finally block still closes
            // the editor.
            var created = await _employeeService.CreatePositionAsync(title, deptId);
            if (created is not null)
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // The new position is appended to the current list rather than reloaded, and
                    // it becomes the selection.
                    PositionOptions.Add(created);
                    SelectedPositionItem = created;
                });
                _notifications.ShowSuccess("Job Title", $"\"{title}\" was added.");
            }
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Job Title", ex.Message);
        }
        finally
        {
            // The editor closes and the text clears after success, a null result or an error
            // alike.
            NewJobTitleText = string.Empty;
            IsAddingNewJobTitle = false;
        }
    }

    /// <summary>
    /// The collections are not cleared directly here. Setting SelectedDepartmentItem to null
    /// triggers reloads that empty positions and managers. The empty contract type and null work
    /// location make their option properties null through the sync handlers.
    /// </summary>
    public void Reset()
    {
        EmployeeId = string.Empty;
        SelectedDepartmentItem = null;
        SelectedPositionItem = null;
        SelectedJobLevel = string.Empty;
        WorkHours = string.Empty;
        DirectManager = string.Empty;
        BaseSalary = string.Empty;
        SelectedPayFrequency = "Monthly";
        ContractStartDate = string.Empty;
        ContractEndDate = string.Empty;
        SelectedContractType = string.Empty;
        SelectedProbationPeriod = "None";
        SelectedWorkLocation = null;
        IsAddingNewJobTitle = false;
        NewJobTitleText = string.Empty;
    }

    /// <summary>
    /// Both loads are fire-and-forget; if the department changes quickly, their version checks
    /// discard the results of earlier selections.
    /// </summary>
    partial void OnSelectedDepartmentItemChanged(DepartmentSelectDto? value)
    {
        if (_suppressDepartmentChange) return;
        _ = LoadPositionsForDepartmentAsync(value?.Id);
        _ = LoadManagersForDepartmentAsync(value?.Id);
    }

    /// <summary>
    /// Setting "Part-time" selects the option whose Value is "Part-time"; that option's handler
    /// then sees the flag and returns. A string with no matching option gives a null option.
    /// </summary>
    partial void OnSelectedContractTypeChanged(string value)
    {
        if (_syncingOptions) return;
        _syncingOptions = true;
        SelectedContractTypeOption = ContractTypeOptions.FirstOrDefault(o => (string?)o.Value == value);
        _syncingOptions = false;
    }

    partial void OnSelectedContractTypeOptionChanged(LocalizedOption? value)
    {
        if (_syncingOptions) return;
        _syncingOptions = true;
        // A null option maps to an empty string, matching the field's initial value.
        SelectedContractType = (string?)value?.Value ?? string.Empty;
        _syncingOptions = false;
    }

    partial void OnSelectedWorkLocationChanged(string? value)
    {
        if (_syncingOptions) return;
        _syncingOptions = true;
        SelectedWorkLocationOption = WorkLocationOptions.FirstOrDefault(o => (string?)o.Value == value);
        _syncingOptions = false;
    }

    partial void OnSelectedWorkLocationOptionChanged(LocalizedOption? value)
    {
        if (_syncingOptions) return;
        _syncingOptions = true;
        // Unlike contract type, a null option maps to a null string here, matching the nullable
        // field.
        SelectedWorkLocation = (string?)value?.Value;
        _syncingOptions = false;
    }
}
