/*
 * Backs the employee page. Three sub-view models (directory, departments, positions) load in
 * parallel. A four-step add-employee wizard runs on the shared page navigator. Submit checks step
 * 1, then department and position, then a senior-level/manager conflict. It then asks for
 * confirmation by message. Only the instance that sent that request reacts to
 * EmployeeConfirmedMessage. On confirmation it creates the employee, optionally finalizes system
 * login, uploads the chosen files, resets the wizard and reloads every list.
 */
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using HRSystem.Client.ViewModels.Pages.Employee;
using HRSystem.Client.ViewModels.Pages.WizardSteps;
using HRSystem.Domain.Enums;
using MessageBox = System.Windows.MessageBox;

namespace HRSystem.Client.ViewModels.Pages
{
    public partial class EmployeeViewModel : ObservableObject, IRefreshable
    {
        /// <summary>
        /// Holds the wizard's current step and back history; its property changes drive every
        /// step-related property below.
        /// </summary>
        private readonly IPageNavigator _navigator;
        /// <summary>
        /// The array order defines the step index used everywhere: step1 is 0 and step4 is 3.
        /// </summary>
        private readonly BaseViewModel[] _orderedSteps;

        private readonly Step1ViewModel _step1;
        private readonly Step2ViewModel _step2;
        private readonly Step3ViewModel _step3;
        private readonly Step4ViewModel _step4;

        private readonly IEmployeeService _employeeService;
        private readonly IDocumentService _documentService;
        private readonly INotificationService _notifications;
        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// Makes InitializeAsync load only once per instance; RefreshAsync has no such guard.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Set when this page opens the confirm dialog, so only the page that asked answers
        /// EmployeeConfirmedMessage (earlier page instances stay registered).
        /// </summary>
        private bool _awaitingConfirmation;

        // ══ Page state ═══════════════════════════════════════════════════════════

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsListMode))]
        private bool _isAddingEmployee;

        /// <summary>
        /// Conflict dialog state, filled in by Submit when HasJobLevelConflict is true and cleared
        /// by the two conflict commands.
        /// </summary>
        [ObservableProperty] private bool _isConflictDialogOpen;
        [ObservableProperty] private string _conflictManagerName = string.Empty;
        [ObservableProperty] private bool _isWizardSubmitting;
        [ObservableProperty] private string _wizardError = string.Empty;

        /// <summary>
        /// 0 is the employees tab, 1 departments, 2 positions; the three Is...TabActive flags are
        /// recomputed from it.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsEmployeesTabActive))]
        [NotifyPropertyChangedFor(nameof(IsDepartmentsTabActive))]
        [NotifyPropertyChangedFor(nameof(IsPositionsTabActive))]
        private int _activeTabIndex;

        public bool IsEmployeesTabActive => ActiveTabIndex == 0;
        public bool IsDepartmentsTabActive => ActiveTabIndex == 1;
        public bool IsPositionsTabActive => ActiveTabIndex == 2;

        // ══ Sub-ViewModels ═══════════════════════════════════════════════════════

        /// <summary>Employee directory/list page state.</summary>
        public Employee.EmployeeDirectoryViewModel Directory { get; }

        public EmployeeDepartmentsViewModel Departments { get; }

        public EmployeePositionsViewModel Positions { get; }

        /// <summary>
        /// Read from the session's current user on each access; StartAddEmployee also checks it, so
        /// the command does nothing without the Create permission.
        /// </summary>
        public bool CanAddEmployee
            => PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Employees", "Create");

        public EmployeeViewModel(
            IPageNavigator navigator,
            Step1ViewModel step1,
            Step2ViewModel step2,
            Step3ViewModel step3,
            Step4ViewModel step4,
            IEmployeeService employeeService,
            IDepartmentService departmentService,
            IPositionService positionService,
            IDocumentService documentService,
            INotificationService notifications,
            ISessionManager sessionManager,
            ICsvExportService csvExport,
            IFileDialogService fileDialogService)
        {
            _navigator = navigator;
            _step1 = step1;
            _step2 = step2;
            _step3 = step3;
            _step4 = step4;
            _employeeService = employeeService;
            _documentService = documentService;
            _notifications = notifications;
            _sessionManager = sessionManager;
            // This order is what CurrentStepIndex, NextStep and JumpToStep index into.
            _orderedSteps = new BaseViewModel[] { step1, step2, step3, step4 };

            // Sub-ViewModels
            Directory = new Employee.EmployeeDirectoryViewModel(
                employeeService, csvExport, notifications, sessionManager);
            Departments = new EmployeeDepartmentsViewModel(
                employeeService, departmentService, notifications, sessionManager, csvExport, fileDialogService);
            Positions = new EmployeePositionsViewModel(
                positionService, departmentService, notifications, csvExport, sessionManager);

            // Gives step 4 callbacks that jump back to steps 1–3, for example to edit a section
            // from the summary.
            step4.Initialize(step1, step2, step3,
                () => JumpToStep(0),
                () => JumpToStep(1),
                () => JumpToStep(2));

            // Re-raises the derived step properties whenever the navigator changes.
            _navigator.PropertyChanged += OnNavigatorPropertyChanged;

            // Any sender of StartAddEmployeeMessage opens the wizard here, the same as the command
            // does.
            WeakReferenceMessenger.Default.Register<StartAddEmployeeMessage>(this, (_, _) => StartAddEmployee());
            WeakReferenceMessenger.Default.Register<EmployeeConfirmedMessage>(this, async (_, msg) =>
            {
                // Ignores confirmations this instance did not ask for, and clears the flag first
                // so a repeated message is not handled twice.
                if (!_awaitingConfirmation) return;
                _awaitingConfirmation = false;
                await OnEmployeeConfirmedAsync(msg.SendInvitationEmail);
            });

            // NextButtonText is built from resources, so it must be re-read after a language
            // switch.
            LocalizationManager.LanguageChanged += (_, _) => OnPropertyChanged(nameof(NextButtonText));

            // The task is discarded, so the constructor returns before the lists have loaded.
            _ = InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            if (_initialized) return;
            _initialized = true;

            // The three loads run concurrently; the department sync must wait for all of them
            // because it reads the snapshot filled by LoadDepartmentsAsync.
            await Task.WhenAll(
                Directory.LoadDirectoryAsync(),
                Departments.LoadDepartmentsAsync(),
                Positions.LoadPositionsAsync());

            Directory.SyncDepartmentsFromSelect(Departments.DepartmentSelectSnapshot);
        }

        /// <summary>
        /// Reloads all three lists on every call, with the same department sync as InitializeAsync;
        /// the confirmed-create path calls it too.
        /// </summary>
        public async Task RefreshAsync()
        {
            await Task.WhenAll(
                Directory.LoadDirectoryAsync(),
                Departments.LoadDepartmentsAsync(),
                Positions.LoadPositionsAsync());
            Directory.SyncDepartmentsFromSelect(Departments.DepartmentSelectSnapshot);
        }

        // ══ Shared navigation properties (used by XAML) ═════════════════════════

        public IPageNavigator Navigator => _navigator;
        public Step1ViewModel Step1 => _step1;
        public Step4ViewModel Step4 => _step4;

        public bool IsListMode => !IsAddingEmployee;

        /// <summary>
        /// Array.IndexOf returns -1 when the current step is not one of the four, so then every
        /// IsStepN is false and NextButtonText falls to its default.
        /// </summary>
        public int CurrentStepIndex => Array.IndexOf(_orderedSteps, _navigator.CurrentStep);
        public bool IsStep1 => CurrentStepIndex == 0;
        public bool IsStep2 => CurrentStepIndex == 1;
        public bool IsStep3 => CurrentStepIndex == 2;
        public bool IsStep4 => CurrentStepIndex == 3;
        /// <summary>
        /// For example, on step 3 (index 2) steps 1 and 2 count as complete and step 3 does not.
        /// </summary>
        public bool IsStep1Complete => CurrentStepIndex > 0;
        public bool IsStep2Complete => CurrentStepIndex > 1;
        public bool IsStep3Complete => CurrentStepIndex > 2;
        public bool CanGoPrevious => _navigator.CanGoBack;

        /// <summary>
        /// For example, at index 1 the text is the Btn_Next resource, ": ", then the
        /// Wiz_Step3_Title resource, which names the step the button leads to.
        /// </summary>
        public string NextButtonText => CurrentStepIndex switch
        {
            0 => Res("Btn_Next") + ": " + Res("Wiz_Step2_Title"),
            1 => Res("Btn_Next") + ": " + Res("Wiz_Step3_Title"),
            2 => Res("Btn_Next") + ": " + Res("Wiz_Step4_Title"),
            _ => Res("Btn_Next")
        };

        /// <summary>
        /// Falls back to the key itself when the resource is missing or is not a string.
        /// </summary>
        private static string Res(string key) =>
            System.Windows.Application.Current.Resources[key] as string ?? key;

        // ══ Commands ════════════════════════════════════════════════════════════

        [RelayCommand]
        private void StartAddEmployee()
        {
            if (!CanAddEmployee) return;
            // Steps 1–3 are reset and step 4's confirmation is cleared, so a new run starts empty.
            _step1.Reset(); _step2.Reset(); _step3.Reset();
            _step4.IsConfirmed = false;
            // History is cleared before going to step 1, so Back cannot return into a previous
            // run.
            _navigator.ClearHistory();
            _navigator.NavigateTo(_orderedSteps[0]);
            IsAddingEmployee = true;
            // Started without awaiting, so step 2's lookups may still be loading while step 1 is
            // shown.
            _ = _step2.RefreshLookupsAsync();
        }

        [RelayCommand]
        private void CancelAddEmployee()
        {
            IsAddingEmployee = false;
            _awaitingConfirmation = false;
            // Only step 1 is reset here; StartAddEmployee resets all three on the next start.
            _step1.Reset();
            _navigator.ClearHistory();
        }

        [RelayCommand]
        private void NextStep()
        {
            WizardError = string.Empty;

            // Only step 1 is validated on Next; the other steps are checked at Submit.
            if (CurrentStepIndex == 0)
            {
                _step1.MarkAllStep1FieldsTouched();
                if (_step1.HasStep1ValidationErrors)
                {
                    _notifications.ShowError("Employee", Res("Wiz_ErrorFixValidation"));
                    return;
                }
            }

            // From the last step (index 3) next is 4, so nothing happens. From index -1 next is 0,
            // so Next goes to step 1.
            int next = CurrentStepIndex + 1;
            if (next < _orderedSteps.Length)
            {
                // Loads are started just before entering the step: step 2's lookups, or step 3's
                // default role.
                if (next == 1) _ = _step2.RefreshLookupsAsync();
                if (next == 2) _ = _step3.EnsureDefaultRoleAsync();
                _navigator.NavigateTo(_orderedSteps[next]);
            }
        }

        /// <summary>
        /// CanExecute is re-evaluated through NotifyCanExecuteChanged in
        /// OnNavigatorPropertyChanged.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanGoPrevious))]
        private void PreviousStep() => _navigator.GoBack();

        private bool HasJobLevelConflict()
        {
            // The level is trimmed, and the senior-level match ignores case. A conflict needs both
            // a direct manager and a level in SeniorLevels.
            string level = _step2.SelectedJobLevel?.Trim() ?? string.Empty;
            return !string.IsNullOrEmpty(_step2.DirectManager)
                && !string.IsNullOrEmpty(level)
                && Models.JobLevelList.SeniorLevels.Contains(level, StringComparer.OrdinalIgnoreCase);
        }

        [RelayCommand]
        private void DismissConflict()
        {
            // Goes ahead despite the conflict, the same way Submit ends when there is none.
            IsConflictDialogOpen = false;
            _awaitingConfirmation = true;
            WeakReferenceMessenger.Default.Send(
                new ShowConfirmDialogMessage(_step1.FullName, _step1.WorkEmail));
        }

        [RelayCommand]
        private void ReviewConflictDetails()
        {
            // Sends the user back to step 2, where the manager and job level are chosen.
            IsConflictDialogOpen = false;
            _navigator.NavigateTo(_orderedSteps[1]);
        }

        [RelayCommand]
        private void Submit()
        {
            // The checks run in order and stop at the first failure: step 1 fields, then
            // department and position, then the job-level conflict. Each failure sends the user to
            // the step to fix, or opens the conflict dialog.
            WizardError = string.Empty;

            _step1.MarkAllStep1FieldsTouched();
            if (_step1.HasStep1ValidationErrors)
            {
                _notifications.ShowError("Employee", Res("Wiz_ErrorRequiredFields"));
                _navigator.NavigateTo(_orderedSteps[0]);
                return;
            }
            if (_step2.SelectedDepartmentItem is null || _step2.SelectedPositionItem is null)
            {
                _notifications.ShowError("Employee", Res("Wiz_ErrorDepartmentJobTitle"));
                _navigator.NavigateTo(_orderedSteps[1]);
                return;
            }
            if (HasJobLevelConflict())
            {
                ConflictManagerName = _step2.DirectManager;
                IsConflictDialogOpen = true;
                return;
            }

            // Set before sending, so the EmployeeConfirmedMessage handler registered in the
            // constructor accepts the reply.
            _awaitingConfirmation = true;
            WeakReferenceMessenger.Default.Send(new ShowConfirmDialogMessage(_step1.FullName, _step1.WorkEmail));
        }

        /// <summary>
        /// Runs after the user confirms. A null create result stops early. System access and
        /// document failures do not undo the create; they only change the notifications shown.
        /// State bound to the UI is changed through the application dispatcher.
        /// </summary>
        private async Task OnEmployeeConfirmedAsync(bool sendInvitationEmail)
        {
            IsWizardSubmitting = true;
            WizardError = string.Empty;

            try
            {
                EmployeeDto? createResult = null;
                // Holds an exception from the block below, so it can be reported after that block
                // ends.
                Exception? createException = null;

                try
                {
                    var dto = BuildCreateEmployeeDto();
                    createResult = await _employeeService.CreateEmployeeAsync(dto);
                    // A null result shows the failure and returns; the finally still clears
                    // IsWizardSubmitting.
                    if (createResult is null)
                    {
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            WizardError = Res("Wiz_ErrorCreateFailed");
                            _notifications.ShowError(Res("Wiz_ErrorCreateFailed"),
                                $"Could not create {_step1.FullName}.", PageKey.Employee);
                        });
                        return;
                    }

                    // Set when login is enabled and either no role resolves, finalizing returns
                    // false, or finalizing throws; the employee record stays created.
                    bool systemAccessFailed = false;
                    if (_step3.IsSystemLoginEnabled)
                    {
                        Guid? roleId = _step3.ResolveSelectedRoleId();
                        if (roleId is null)
                        {
                            systemAccessFailed = true;
                        }
                        else
                        {
                            try
                            {
                                bool finalized = await _employeeService.FinalizeEmployeeAsync(
                                    createResult.Id,
                                    new FinalizeEmployeeDto(sendInvitationEmail, true, roleId));
                                systemAccessFailed = !finalized;
                            }
                            catch (Exception)
                            {
                                systemAccessFailed = true;
                            }
                        }
                    }

                    // The files picked in step 3 go to the new employee's documents; the reset below
                    // clears them.
                    bool documentsFailed = false;
                    // ToList iterates over a copy of the step 3 list. Each file is named by its
                    // file name without extension and filed as Other. A null result or an
                    // exception marks documents as failed without stopping the other uploads.
                    foreach (var document in _step3.UploadedDocuments.ToList())
                    {
                        try
                        {
                            documentsFailed |= await _documentService.UploadAsync(createResult.Id,
                                System.IO.Path.GetFileNameWithoutExtension(document.FileName), null,
                                DocumentCategory.Other, null, document.FilePath) is null;
                        }
                        catch (Exception)
                        {
                            documentsFailed = true;
                        }
                    }

                    // Captured before the reset below clears step 1.
                    string? createdName = _step1.FullName;
                    await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        // Leaves the wizard and clears steps 1–3 and the history, whatever
                        // happened to system access or documents.
                        IsAddingEmployee = false;
                        _step1.Reset(); _step2.Reset(); _step3.Reset();
                        _navigator.ClearHistory();
                        if (systemAccessFailed)
                            _notifications.ShowError("Employee", Res("Wiz_ErrorSystemAccessFailed"), PageKey.Employee);
                        else
                            _notifications.ShowSuccess("Employee added",
                                $"{createdName} has been added to the directory.", PageKey.Employee);
                        // The documents warning is shown in addition to the success or
                        // system-access message.
                        if (documentsFailed)
                            _notifications.ShowWarning("Employee", Res("Wiz_DocumentsUploadFailed"), PageKey.Employee);
                    });

                    // Directory paging goes back to the first page before the reload.
                    if (Directory.CurrentPage != 1) Directory.CurrentPage = 1;
                    await RefreshAsync();
                }
                catch (Exception ex)
                {
                    // Catches any exception thrown in the block above, including from building the
                    // DTO, creating, or the final refresh.
                    createException = ex;
                }

                // The exception message is shown both inline in the wizard and as a notification.
                if (createException is not null)
                    await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        WizardError = createException.Message;
                        _notifications.ShowError(
                            Res("Emp_CreateFailed"),
                            createException.Message,
                            PageKey.Employee);
                    });
            }
            finally
            {
                // Runs on every path, including the early return and the caught exception.
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => IsWizardSubmitting = false);
            }
        }

        /// <summary>
        /// Maps the wizard fields into the create request. Blank text becomes null and most text is
        /// trimmed. The contract start date is used as both the hire date and the contract start.
        /// The currency is fixed as "EGP".
        /// </summary>
        private CreateEmployeeDto BuildCreateEmployeeDto()
        {
            Guid? deptId = _step2.SelectedDepartmentItem?.Id;
            Guid? posId = _step2.SelectedPositionItem?.Id;
            DateOnly? dob = ParseDate(_step1.DateOfBirth);
            DateOnly? contractStart = ParseDate(_step2.ContractStartDate);
            DateOnly? contractEnd = ParseDate(_step2.ContractEndDate);
            // decimal.TryParse uses the current culture; text that does not parse gives no salary
            // instead of an error.
            decimal? salary = decimal.TryParse(_step2.BaseSalary, out var s) ? s : (decimal?)null;

            // Exact, case-sensitive match: "Part-time" gives PartTime, while "part-time", null or
            // any other value gives FullTime.
            EmploymentType contractType = _step2.SelectedContractType switch
            {
                "Full-time" => EmploymentType.FullTime,
                "Part-time" => EmploymentType.PartTime,
                "Contract" => EmploymentType.Contract,
                "Internship" => EmploymentType.Internship,
                "Freelance" => EmploymentType.Freelance,
                _ => EmploymentType.FullTime
            };

            return new CreateEmployeeDto(
                FirstName: _step1.FirstName.Trim(),
                LastName: _step1.LastName.Trim(),
                Email: _step1.WorkEmail.Trim(),
                MiddleName: null,
                EmployeeCode: string.IsNullOrWhiteSpace(_step2.EmployeeId) ? null : _step2.EmployeeId.Trim(),
                DateOfBirth: dob,
                Gender: ParseGender(_step1.SelectedGender),
                NationalId: string.IsNullOrWhiteSpace(_step1.IdNumber) ? null : _step1.IdNumber.Trim(),
                PassportNumber: null,
                MaritalStatus: null,
                Nationality: string.IsNullOrWhiteSpace(_step1.SelectedNationality) ? null : _step1.SelectedNationality,
                TaxId: null,
                IdentityType: ParseIdentityType(_step1.SelectedIdentityType),
                PhoneNumber: string.IsNullOrWhiteSpace(_step1.FullPhoneNumber) ? null : _step1.FullPhoneNumber,
                MobileNumber: null,
                PersonalEmail: string.IsNullOrWhiteSpace(_step1.PersonalEmail) ? null : _step1.PersonalEmail.Trim(),
                Address: null,
                City: string.IsNullOrWhiteSpace(_step1.Location) ? null : _step1.Location.Trim(),
                State: null,
                Country: null,
                PostalCode: null,
                HireDate: contractStart,
                ProbationEndDate: null,
                EmploymentStatus: EmploymentStatus.Active,
                EmploymentType: contractType,
                WorkLocation: _step2.SelectedWorkLocation,
                ContractStartDate: contractStart,
                ContractEndDate: contractEnd,
                AnnualLeaveDays: null,
                JoinAnnouncement: null,
                Headquarters: null,
                WorkingHours: string.IsNullOrWhiteSpace(_step2.WorkHours) ? null : _step2.WorkHours.Trim(),
                DepartmentId: deptId,
                PositionId: posId,
                JobLevel: string.IsNullOrWhiteSpace(_step2.SelectedJobLevel)
                    ? null
                    : _step2.SelectedJobLevel.Trim(),
                ManagerId: ResolveManagerId(_step2.DirectManager),
                WorkShiftId: null,
                Salary: salary,
                SalaryCurrency: "EGP",
                PayFrequency: string.IsNullOrWhiteSpace(_step2.SelectedPayFrequency)
                    ? null
                    : _step2.SelectedPayFrequency.Trim(),
                BankName: null,
                BankAccountNumber: null,
                BankRoutingNumber: null,
                EmergencyContactName: null,
                EmergencyContactRelation: null,
                EmergencyContactPhone: string.IsNullOrWhiteSpace(_step1.FullEmergencyNumber) ? null : _step1.FullEmergencyNumber,
                ProfilePictureUrl: _step1.PhotoPath,
                Notes: null,
                EnableSystemLogin: _step3.IsSystemLoginEnabled,
                RoleId: _step3.ResolveSelectedRoleId());
        }

        /// <summary>
        /// Blank names give no manager. Otherwise the first manager whose FullName equals the text
        /// exactly is used, or null if none matches or the list is missing.
        /// </summary>
        private Guid? ResolveManagerId(string managerName)
        {
            if (string.IsNullOrWhiteSpace(managerName)) return null;
            var managers = _step2.ManagersForSelect;
            if (managers is null) return null;
            return managers.FirstOrDefault(m => m.FullName == managerName)?.Id;
        }

        /// <summary>
        /// Blank or unparsable text gives null; DateOnly.TryParse uses the current culture.
        /// </summary>
        private static DateOnly? ParseDate(string? s)
            => string.IsNullOrWhiteSpace(s) ? null
                : DateOnly.TryParse(s, out var d) ? d : (DateOnly?)null;

        /// <summary>
        /// Matching ignores case, so "Female" gives Gender.Female; null or any other text gives
        /// null.
        /// </summary>
        private static Gender? ParseGender(string? s) => s?.ToLowerInvariant() switch
        {
            "male" => Gender.Male,
            "female" => Gender.Female,
            "other" => Gender.Other,
            _ => null
        };

        /// <summary>
        /// Matching ignores case, so "Passport" gives IdentityType.Passport; unmatched text,
        /// including null, gives null.
        /// </summary>
        private static IdentityType? ParseIdentityType(string? s) => s?.ToLowerInvariant() switch
        {
            "national id" => IdentityType.NationalId,
            "passport" => IdentityType.Passport,
            "driver's license" => IdentityType.DriverLicense,
            "residence permit" => IdentityType.ResidencePermit,
            _ => null
        };

        /// <summary>
        /// Rebuilds the history by visiting each step up to the target, so Back still walks down
        /// one step at a time. For example, target 1 visits step 1 and then step 2.
        /// </summary>
        private void JumpToStep(int targetIndex)
        {
            _navigator.ClearHistory();
            for (int i = 0; i <= targetIndex; i++)
                _navigator.NavigateTo(_orderedSteps[i]);

            // Matches NextStep's default-role load on entering step 3; jumping to step 2 does not
            // refresh its lookups.
            if (targetIndex == 2)
                _ = _step3.EnsureDefaultRoleAsync();
        }

        /// <summary>
        /// Every navigator property change raises all derived step properties and the Previous
        /// command's CanExecute, whatever property changed.
        /// </summary>
        private void OnNavigatorPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(CurrentStepIndex));
            OnPropertyChanged(nameof(IsStep1));
            OnPropertyChanged(nameof(IsStep2));
            OnPropertyChanged(nameof(IsStep3));
            OnPropertyChanged(nameof(IsStep4));
            OnPropertyChanged(nameof(IsStep1Complete));
            OnPropertyChanged(nameof(IsStep2Complete));
            OnPropertyChanged(nameof(IsStep3Complete));
            OnPropertyChanged(nameof(CanGoPrevious));
            OnPropertyChanged(nameof(NextButtonText));
            PreviousStepCommand.NotifyCanExecuteChanged();
        }

        // ══ Sub-tab navigation ══════════════════════════════════════════════════

        [RelayCommand]
        private void SwitchToEmployeesTab() => ActiveTabIndex = 0;

        /// <summary>
        /// Besides switching the tab, tells the departments view model it is now active.
        /// </summary>
        [RelayCommand]
        private void SwitchToDepartmentsTab()
        {
            ActiveTabIndex = 1;
            Departments.OnTabActivated();
        }

        [RelayCommand]
        private void SwitchToPositionsTab()
        {
            // Positions reload, without awaiting, each time this tab is opened.
            ActiveTabIndex = 2;
            _ = Positions.LoadPositionsAsync();
        }
    }
}
