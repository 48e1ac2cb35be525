/*
 * Backs an employee profile page: LoadEmployeeAsync fetches one employee alongside the department
 * and shift option lists, then PopulateFromDto pushes the result into the child view models for
 * personal info, job details, timeline and contracts. Which tabs can be shown depends on
 * permissions of the session's current user, and switching to tabs 2, 3 or 4 starts a load of
 * documents, contracts or compensation history. Saving and photo upload both build a full
 * UpdateEmployeeDto from the current UI values merged with the last loaded employee, so a
 * successful load must set _currentEmployee before either can send anything. Service results are
 * applied on the UI thread through UiThreadHelper, and a contract-changed message for the shown
 * employee reloads it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;
using HRSystem.Client.Utilities;
using HRSystem.Domain.Common;
using HRSystem.Client.ViewModels.Pages.EmployeeProfile;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages;

public partial class EmployeeProfileViewModel : ObservableObject
{
    /// <summary>
    /// Looks up a string resource of the running WPF application; when there is no application, or
    /// the key is missing or not a string, the key itself is returned, so a missing entry shows its
    /// key text.
    /// </summary>
    private static string Res(string key) =>
        System.Windows.Application.Current?.Resources[key] as string ?? key;
    private readonly IEmployeeService _employeeService;
    private readonly IFileUploadService _fileUploadService;
    private readonly IFileDialogService _fileDialogService;
    private readonly IEmployeeProfileLogger _logger;
    private readonly INotificationService _notifications;
    private readonly ISessionManager _sessionManager;

    /// <summary>
    /// Set at the start of LoadEmployeeAsync, before the fetch succeeds; while it is Guid.Empty,
    /// OnSelectedTabIndexChanged starts no tab loads.
    /// </summary>
    private Guid _employeeId;
    /// <summary>
    /// Last employee returned by the server; BuildUpdateDtoFromUi copies every field the page does
    /// not edit from it, and while it is null, saving and persisting a photo are skipped.
    /// </summary>
    private EmployeeDto? _currentEmployee;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _isSaving;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _initials = "?";

    [ObservableProperty]
    private string? _photoPath;

    [ObservableProperty]
    private bool _isOnline = true;

    [ObservableProperty]
    private bool _isUploadingPhoto;

    /// <summary>
    /// Tab index in the range 0 to 5; each change re-raises all six Is*Tab flags so the view can
    /// switch panels.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPersonalInfoTab))]
    [NotifyPropertyChangedFor(nameof(IsJobDetailsTab))]
    [NotifyPropertyChangedFor(nameof(IsDocumentsTab))]
    [NotifyPropertyChangedFor(nameof(IsContractsTab))]
    [NotifyPropertyChangedFor(nameof(IsCompensationTab))]
    [NotifyPropertyChangedFor(nameof(IsPerformanceTab))]
    private int _selectedTabIndex;

    /// <summary>
    /// The document, contract and work shift services are only handed to the child view models and
    /// are not kept in fields here.
    /// </summary>
    public EmployeeProfileViewModel(
        IEmployeeService employeeService,
        IFileUploadService fileUploadService,
        IDocumentService documentService,
        IContractService contractService,
        IWorkShiftService workShiftService,
        IFileDialogService fileDialogService,
        IEmployeeProfileLogger logger,
        INotificationService notifications,
        ISessionManager sessionManager)
    {
        _employeeService = employeeService;
        _fileUploadService = fileUploadService;
        _fileDialogService = fileDialogService;
        _logger = logger;
        _notifications = notifications;
        _sessionManager = sessionManager;

        Personal = new PersonalInfoViewModel();
        Job = new JobDetailsViewModel(employeeService, workShiftService, logger);
        Documents = new EmployeeProfileDocumentsViewModel(
            documentService, fileDialogService, logger, notifications, sessionManager);
        Contracts = new EmployeeProfileContractsViewModel(
            contractService, logger, notifications, sessionManager);
        Compensation = new EmployeeProfileCompensationViewModel(employeeService, logger, notifications);
        Timeline = new TimelineViewModel();

        // Forwards child changes so the page-level JobTitle, Department and IsOnline values follow
        // edits made in the child view models.
        Job.PropertyChanged += OnJobPropertyChanged;
        Personal.PropertyChanged += OnPersonalPropertyChanged;

        // The messenger keeps only a weak reference to this view model; the reload is not awaited,
        // and LoadEmployeeAsync catches its own errors.
        WeakReferenceMessenger.Default.Register<EmployeeContractChangedMessage>(this, (_, msg) =>
        {
            if (msg.EmployeeId == _employeeId)
                _ = LoadEmployeeAsync(msg.EmployeeId);
        });
    }

    public PersonalInfoViewModel Personal { get; }

    public JobDetailsViewModel Job { get; }

    public EmployeeProfileDocumentsViewModel Documents { get; }

    public EmployeeProfileContractsViewModel Contracts { get; }

    public EmployeeProfileCompensationViewModel Compensation { get; }

    public TimelineViewModel Timeline { get; }

    private void OnJobPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Choosing a list item can change the title or department text, so any of these four names
        // re-raises both forwarded properties.
        if (e.PropertyName is nameof(JobDetailsViewModel.JobTitle)
            or nameof(JobDetailsViewModel.Department)
            or nameof(JobDetailsViewModel.SelectedJobTitleItem)
            or nameof(JobDetailsViewModel.SelectedDepartmentItem))
        {
            OnPropertyChanged(nameof(JobTitle));
            OnPropertyChanged(nameof(Department));
        }
    }

    private void OnPersonalPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(PersonalInfoViewModel.SelectedEmploymentStatus))
            return;

        // IsOnline follows the edited status at once, before saving; any status other than Active
        // shows as offline.
        IsOnline = Personal.SelectedEmploymentStatus == EmploymentStatus.Active;
    }

    public bool HasPhoto => !string.IsNullOrEmpty(PhotoPath);
    public string JobTitle => Job.JobTitle;
    public string Department => Job.Department;

    partial void OnPhotoPathChanged(string? value)
    {
        OnPropertyChanged(nameof(HasPhoto));
    }

    /// <summary>
    /// Runs after the value has changed. A disallowed index is replaced by FirstAllowedTab, which
    /// re-enters this hook; when no tab is allowed, FirstAllowedTab returns 0, that equals the
    /// value on re-entry, and the recursion stops there.
    /// </summary>
    partial void OnSelectedTabIndexChanged(int value)
    {
        if (!IsTabAllowed(value))
        {
            var allowed = FirstAllowedTab();
            if (allowed != value)
                SelectedTabIndex = allowed;
            return;
        }

        if (_employeeId == Guid.Empty)
            return;

        // The tab loads are not awaited and run again each time the tab is entered; tabs 0, 1 and
        // 5 load nothing here.
        if (value == 2)
        {
            Documents.LoadDocumentsAsync(_employeeId);
            return;
        }

        if (value == 3)
        {
            Contracts.LoadContractsAsync(_employeeId);
            return;
        }

        if (value == 4)
            Compensation.LoadHistoryAsync(_employeeId);
    }

    [RelayCommand]
    private async Task UploadProfilePhotoAsync()
    {
        if (!CanEditEmployee)
            return;

        var localPath = _fileDialogService.ShowOpenFileDialog(
            new OpenFileDialogOptions(
                "Select Profile Picture",
                "Image files (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png",
                CheckFileExists: true));

        if (localPath is null)
            return;

        await UiThreadHelper.RunOnUiAsync(() =>
        {
            PhotoPath = localPath;
            IsUploadingPhoto = true;
        });

        try
        {
            var uploadedPath = await _fileUploadService.UploadProfilePictureAsync(localPath);
            // When the upload returns no path, the local file path is what gets stored on the
            // employee.
            var persistedPath = uploadedPath ?? localPath;

            if (_currentEmployee is not null)
            {
                // The DTO carries every current UI value, so unsaved edits on other tabs are sent
                // along with the new picture.
                var dto = BuildUpdateDtoFromUi() with { ProfilePictureUrl = persistedPath };
                var updated = await _employeeService.UpdateEmployeeAsync(_employeeId, dto);
                await UiThreadHelper.RunOnUiAsync(() =>
                {
                    if (updated != null)
                    {
                        // Only the baseline is replaced; PopulateFromDto is not called, so the
                        // fields on screen keep their current values.
                        _currentEmployee = updated;
                        _notifications.ShowSuccess("Profile Photo Updated", "Profile photo updated successfully.");
                    }
                    else
                        _notifications.ShowError("Profile Photo", "Failed to save profile photo.");
                });
            }
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, nameof(UploadProfilePhotoAsync));
            // A blank API message falls back to a generic text so the notification is never empty.
            var message = string.IsNullOrWhiteSpace(ex.Message) ? "Request could not be completed. Please try again." : ex.Message;
            await UiThreadHelper.RunOnUiAsync(() => _notifications.ShowError("Profile Photo", message));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(UploadProfilePhotoAsync));
            await UiThreadHelper.RunOnUiAsync(() =>
                _notifications.ShowError("Profile Photo", $"Failed to upload photo: {ex.Message}"));
        }
        finally
        {
            // Runs on success and on failure alike, so the upload indicator is always cleared.
            await UiThreadHelper.RunOnUiAsync(() => IsUploadingPhoto = false);
        }
    }

    public bool IsPersonalInfoTab => SelectedTabIndex == 0;
    public bool IsJobDetailsTab => SelectedTabIndex == 1;
    public bool IsDocumentsTab => SelectedTabIndex == 2;
    public bool IsContractsTab => SelectedTabIndex == 3;
    public bool IsCompensationTab => SelectedTabIndex == 4;
    public bool IsPerformanceTab => SelectedTabIndex == 5;

    /// <summary>
    /// Each flag asks PermissionHelper about the session's current user on every read; the
    /// Personal, Job and Compensation tabs all share the Employees/View permission.
    /// </summary>
    public bool CanShowPersonalTab => Has("Employees", "View");
    public bool CanShowJobTab => Has("Employees", "View");
    public bool CanShowDocumentsTab => Has("Documents", "View");
    public bool CanShowContractsTab => Has("Contracts", "View");
    public bool CanShowCompensationTab => Has("Employees", "View");
    public bool CanShowPerformanceTab => Has("Performance", "View");
    public bool CanEditEmployee => Has("Employees", "Update");
    public bool CanUploadDocument => Has("Documents", "Create");
    public bool CanDeleteDocument => Has("Documents", "Delete");
    public bool CanCreateContract => Has("Contracts", "Create");
    public bool CanDeleteContract => Has("Contracts", "Delete");

    private bool Has(string module, string action) =>
        Helpers.PermissionHelper.HasPermission(_sessionManager.CurrentUser, module, action);

    [RelayCommand]
    private void SelectTab(string? index)
    {
        // The command parameter is the tab index as text, for example "3" for contracts;
        // non-numeric or disallowed values are ignored here instead of being redirected.
        if (!int.TryParse(index, out var tab))
            return;

        if (!IsTabAllowed(tab))
            return;

        SelectedTabIndex = tab;
    }

    /// <summary>
    /// Any index outside 0 to 5 counts as not allowed.
    /// </summary>
    private bool IsTabAllowed(int tab) => tab switch
    {
        0 => CanShowPersonalTab,
        1 => CanShowJobTab,
        2 => CanShowDocumentsTab,
        3 => CanShowContractsTab,
        4 => CanShowCompensationTab,
        5 => CanShowPerformanceTab,
        _ => false
    };

    /// <summary>
    /// Example: a user without Employees/View but with Documents/View gets 2. It returns 0 when no
    /// tab is allowed.
    /// </summary>
    private int FirstAllowedTab()
    {
        for (var i = 0; i <= 5; i++)
        {
            if (IsTabAllowed(i))
                return i;
        }

        return 0;
    }

    /// <summary>
    /// Both commands run the same save and differ only in the failure text that is shown.
    /// </summary>
    [RelayCommand]
    private Task SaveChangesAsync() => SaveProfileAsync("Failed to save changes.");

    [RelayCommand]
    private Task UpdateJobDataAsync() => SaveProfileAsync("Failed to update job details.");

    private async Task SaveProfileAsync(string failureMessage)
    {
        if (_currentEmployee is null || !CanEditEmployee)
            return;

        // Marking the phone fields as touched makes their validation errors visible even if the
        // user never edited them, and then the save is refused.
        Personal.MarkPhoneFieldsTouched();
        if (Personal.HasPhoneValidationErrors)
        {
            _notifications.ShowError("Profile", EmployeeProfileMessages.InvalidPhone);
            return;
        }

        IsSaving = true;
        try
        {
            // Dates are normalized before the DTO is built so that BuildUpdateDtoFromUi reads the
            // normalized values.
            Job.NormalizeJoiningDateForSave();
            Personal.NormalizeDatesForSave();
            var dto = BuildUpdateDtoFromUi();
            var updated = await _employeeService.UpdateEmployeeAsync(_employeeId, dto);
            // After a successful update the employee is fetched again; a null re-fetch falls back
            // to the update result, and a failed update leaves refreshed null, which shows
            // failureMessage.
            var refreshed = updated != null
                ? await _employeeService.GetEmployeeByIdAsync(_employeeId) ?? updated
                : null;
            await UiThreadHelper.RunOnUiAsync(() =>
            {
                if (refreshed != null)
                {
                    _currentEmployee = refreshed;
                    // Overwrites all the UI fields with the values the server returned.
                    PopulateFromDto(refreshed);
                    _notifications.ShowSuccess(Res("EmpProfile_SavedTitle"), Res("EmpProfile_SavedMessage"));
                }
                else
                    _notifications.ShowError("Profile", failureMessage);
            });
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, nameof(SaveProfileAsync));
            var message = string.IsNullOrWhiteSpace(ex.Message) ? "Request could not be completed. Please try again." : ex.Message;
            await UiThreadHelper.RunOnUiAsync(() => _notifications.ShowError("Profile", message));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(SaveProfileAsync));
            await UiThreadHelper.RunOnUiAsync(() => _notifications.ShowError("Profile", ex.Message));
        }
        finally
        {
            await UiThreadHelper.RunOnUiAsync(() => IsSaving = false);
        }
    }

    [RelayCommand]
    private void GoBack()
    {
        WeakReferenceMessenger.Default.Send(new NavigateToPageMessage(Navigation.PageKey.Employee));
    }

    [RelayCommand]
    private void Edit()
    {
        // Editing only means switching to the Personal tab, and only when the user may update
        // employees and view that tab.
        if (!CanEditEmployee || !CanShowPersonalTab)
            return;

        SelectedTabIndex = 0;
    }

    [RelayCommand]
    private void MessageEmployee()
    {
        if (string.IsNullOrWhiteSpace(Personal.WorkEmail))
        {
            _notifications.ShowWarning(Res("Profile_NoEmailTitle"), Res("Profile_NoEmailMsg"));
            return;
        }

        try
        {
            // Opens a mailto link through the shell, which starts the system's default mail
            // handler; a failure such as having no handler is caught below.
            Process.Start(new ProcessStartInfo
            {
                FileName = $"mailto:{Personal.WorkEmail}",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(MessageEmployee));
            _notifications.ShowError(Res("Profile_MailFailedTitle"), Res("Profile_MailFailedMsg"));
        }
    }

    /// <summary>
    /// Sets the id and the documents' id before anything else, so a tab load started by the
    /// SelectedTabIndex assignment below already uses the new employee.
    /// </summary>
    public async Task LoadEmployeeAsync(Guid employeeId)
    {
        _employeeId = employeeId;
        Documents.SetEmployeeId(employeeId);
        IsLoading = true;
        SelectedTabIndex = FirstAllowedTab();

        try
        {
            // The employee fetch runs at the same time as the department and shift option loads;
            // all three finish before PopulateFromDto runs, and a failure in any of them lands in
            // the catch blocks.
            var employeeTask = _employeeService.GetEmployeeByIdAsync(employeeId);
            await Task.WhenAll(employeeTask, Task.WhenAll(
                Job.LoadDepartmentOptionsAsync(),
                Job.LoadWorkShiftOptionsAsync()));

            var employee = await employeeTask;

            if (employee is null)
            {
                await UiThreadHelper.RunOnUiAsync(() =>
                    _notifications.ShowError("Profile", "Employee not found."));
                return;
            }

            _currentEmployee = employee;

            // Positions and managers are loaded one after the other, only when the employee has a
            // department.
            if (employee.DepartmentId.HasValue)
            {
                await Job.LoadPositionsForDepartmentAsync(employee.DepartmentId);
                await Job.LoadManagersForDepartmentAsync(employee.DepartmentId);
            }

            await UiThreadHelper.RunOnUiAsync(() => PopulateFromDto(employee));
            // Not awaited, so IsLoading clears without waiting for the count; the method catches
            // its own errors and shows 0 on failure.
            _ = LoadDirectReportsCountAsync(employeeId);
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, nameof(LoadEmployeeAsync));
            var message = string.IsNullOrWhiteSpace(ex.Message) ? "Request could not be completed. Please try again." : ex.Message;
            await UiThreadHelper.RunOnUiAsync(() => _notifications.ShowError("Profile", message));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(LoadEmployeeAsync));
            await UiThreadHelper.RunOnUiAsync(() => _notifications.ShowError("Profile", ex.Message));
        }
        finally
        {
            await UiThreadHelper.RunOnUiAsync(() => IsLoading = false);
        }
    }

    private async Task LoadDirectReportsCountAsync(Guid employeeId)
    {
        try
        {
            var reports = await _employeeService.GetDirectReportsAsync(employeeId);
            // A null list counts as zero direct reports.
            await UiThreadHelper.RunOnUiAsync(() => Timeline.DirectReports = reports?.Count ?? 0);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(LoadDirectReportsCountAsync));
            await UiThreadHelper.RunOnUiAsync(() => Timeline.DirectReports = 0);
        }
    }

    /// <summary>
    /// Callers run this on the UI thread. JobTitle and Department are raised explicitly once Job
    /// has been filled in.
    /// </summary>
    private void PopulateFromDto(EmployeeDto dto)
    {
        Name = dto.FullName;
        PhotoPath = dto.ProfilePictureUrl;
        Initials = BuildInitials(dto.FullName);
        IsOnline = dto.EmploymentStatus == EmploymentStatus.Active;

        Personal.ApplyFromDto(dto);
        Job.ApplyFromDto(dto);
        Timeline.ApplyFromDto(dto);
        Contracts.SetNationality(dto.Nationality);

        OnPropertyChanged(nameof(JobTitle));
        OnPropertyChanged(nameof(Department));
    }

    /// <summary>
    /// Splits on spaces only. Examples: "ana maria lopez" gives "AL", "Cher" gives "C", and an
    /// empty or all-space name gives "?".
    /// </summary>
    private static string BuildInitials(string name)
    {
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2)
            return $"{parts[0][0]}{parts[^1][0]}".ToUpper();
        return parts.Length == 1 ? parts[0][0].ToString().ToUpper() : "?";
    }

    /// <summary>
    /// Blank text becomes null and other text is trimmed, so " x " becomes "x".
    /// </summary>
    private static string? NullIfEmpty(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Relies on callers having checked that _currentEmployee is not null. Some blank UI values
    /// fall back to the stored employee (names, code, nationality, currency), while blank contact
    /// and address fields become null, and fields the page does not edit are copied from the stored
    /// employee.
    /// </summary>
    private UpdateEmployeeDto BuildUpdateDtoFromUi()
    {
        var e = _currentEmployee!;
        // A selected manager item whose id is Guid.Empty is treated as no manager.
        var managerId = Job.SelectedManagerItem is not null && Job.SelectedManagerItem.Id != Guid.Empty
            ? Job.SelectedManagerItem.Id
            : (Guid?)null;

        // The level is matched ignoring case against JobLevelConstants.All so that the stored
        // spelling is used; text with no match is kept as typed after trimming, and empty text
        // becomes null.
        var jobLevelRaw = Job.SelectedJobLevel.Trim();
        var jobLevel = NullIfEmpty(
            JobLevelConstants.All.FirstOrDefault(l =>
                string.Equals(l, jobLevelRaw, StringComparison.OrdinalIgnoreCase))
            ?? jobLevelRaw);

        // A blank first or last name keeps the stored value instead of clearing it.
        var firstName = NullIfEmpty(Personal.FirstName) ?? e.FirstName;
        var lastName = NullIfEmpty(Personal.LastName) ?? e.LastName;

        // A single ID input serves both documents: with Passport it goes to the passport number
        // and the stored national ID is kept, otherwise the reverse; blank input keeps both stored
        // values, and a null identity type falls back to the stored type.
        var identityType = Personal.SelectedIdentityType;
        var nationalIdInput = NullIfEmpty(Personal.NationalId);
        var passportNumberForIdentity = identityType == IdentityType.Passport
            ? (nationalIdInput ?? e.PassportNumber)
            : e.PassportNumber;

        // Arguments are positional, so their order must follow the UpdateEmployeeDto constructor
        // exactly; moving one silently changes which field it fills.
        return new UpdateEmployeeDto(
            _employeeId,
            firstName,
            e.MiddleName,
            lastName,
            Personal.WorkEmail.Trim(),
            NullIfEmpty(Job.EmployeeCode) ?? e.EmployeeCode,
            PersonalInfoViewModel.ResolveDateOfBirthForUpdate(Personal.DateOfBirth, e.DateOfBirth),
            Personal.SelectedGender,
            identityType != IdentityType.Passport
                ? (nationalIdInput ?? e.NationalId)
                : e.NationalId,
            passportNumberForIdentity,
            e.MaritalStatus,
            NullIfEmpty(Personal.SelectedNationality ?? string.Empty)
                ?? e.Nationality,
            e.TaxId,
            identityType ?? e.IdentityType,
            NullIfEmpty(Personal.FullWorkPhoneNumber),
            NullIfEmpty(Personal.FullPersonalPhoneNumber),
            NullIfEmpty(Personal.PersonalEmail),
            NullIfEmpty(Personal.StreetAddress),
            NullIfEmpty(Personal.City),
            NullIfEmpty(Personal.StateProvince),
            NullIfEmpty(Personal.SelectedCountry),
            NullIfEmpty(Personal.ZipCode),
            JobDetailsViewModel.ResolveHireDateForUpdate(Job.JoiningDate, e.HireDate),
            JobDetailsViewModel.ResolveOptionalDateForUpdate(Job.ProbationEndDate, e.ProbationEndDate),
            e.TerminationDate,
            e.TerminationReason,
            Personal.SelectedEmploymentStatus,
            Job.SelectedEmploymentType,
            NullIfEmpty(Job.SelectedWorkLocation),
            JobDetailsViewModel.ResolveOptionalDateForUpdate(Job.ContractStartDate, e.ContractStartDate),
            JobDetailsViewModel.ResolveOptionalDateForUpdate(Job.ContractEndDate, e.ContractEndDate),
            e.AnnualLeaveDays,
            e.JoinAnnouncement,
            e.Headquarters,
            NullIfEmpty(Job.WorkingHours),
            Job.SelectedDepartmentItem?.Id,
            Job.SelectedJobTitleItem?.Id,
            jobLevel,
            managerId,
            Job.SelectedWorkShiftItem?.Id is { } shiftId && shiftId != Guid.Empty ? shiftId : null,
            Job.ResolveSalaryForUpdate(e.Salary),
            NullIfEmpty(Job.SelectedSalaryCurrency) ?? e.SalaryCurrency,
            NullIfEmpty(Job.SelectedPayFrequency) ?? e.PayFrequency,
            null,
            null,
            null,
            NullIfEmpty(Personal.EmergencyContactName),
            NullIfEmpty(Personal.EmergencyContactRelation),
            NullIfEmpty(Personal.FullEmergencyPhoneNumber),
            null,
            null,
            e.ProfilePictureUrl,
            e.Notes,
            null,
            null,
            null);
    }
}
