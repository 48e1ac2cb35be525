/*
 * Holds the first wizard step's employee details: names, birth date, gender, photo, nationality,
 * identity type, emails, phone numbers, location and ID number. Each field is a generated
 * observable property, and its change notifications cascade to the display and validation
 * properties built from it. Error text is always computed from current values, but a Has…Error
 * flag only turns true once its field is marked touched, either one field at a time or all at
 * once. Each dropdown selection is held both as a LocalizedOption and as its string value, kept in
 * step by change hooks that share one guard flag. Reset clears the touched flags before blanking
 * the fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Client.Models;
using HRSystem.Client.Utilities;
using HRSystem.Client.Services;
using Microsoft.Win32;

namespace HRSystem.Client.ViewModels.Pages.WizardSteps;

public partial class Step1ViewModel : BaseViewModel
{
    private readonly IFileUploadService _fileUploadService;
    /// <summary>
    /// Set while a sync hook writes its partner property, so the partner's hook returns at once
    /// instead of writing back in an endless loop.
    /// </summary>
    private bool _syncingOptions;
    /// <summary>
    /// The sync hooks cast each option's Value to string and compare it with SelectedNationality,
    /// so a string matching no option leaves SelectedNationalityOption null.
    /// </summary>
    public IReadOnlyList<LocalizedOption> NationalityOptions { get; } =
        new[]
        {
            new LocalizedOption("Egyptian", "Nat_Egyptian"),
            new LocalizedOption("Saudi", "Nat_Saudi"),
            new LocalizedOption("Emirati", "Nat_Emirati"),
            new LocalizedOption("Jordanian", "Nat_Jordanian"),
            new LocalizedOption("Lebanese", "Nat_Lebanese"),
            new LocalizedOption("American", "Nat_American"),
            new LocalizedOption("British", "Nat_British"),
            new LocalizedOption("Canadian", "Nat_Canadian"),
            new LocalizedOption("Indian", "Nat_Indian"),
            new LocalizedOption("Other", "Nat_Other"),
        };

    public IReadOnlyList<LocalizedOption> IdentityTypeOptions { get; } =
        new[]
        {
            new LocalizedOption("National ID", "IdType_NationalId"),
            new LocalizedOption("Passport", "IdType_Passport"),
            new LocalizedOption("Residence Permit", "IdType_ResidencePermit"),
            new LocalizedOption("Driver's License", "IdType_DriversLicense"),
        };

    public Step1ViewModel(IFileUploadService fileUploadService)
    {
        _fileUploadService = fileUploadService;
        // The handler captures this and refreshes every option's display text on each language
        // change, so dropdown labels follow the current language.
        HRSystem.Client.Services.LocalizationManager.LanguageChanged += (_, _) =>
        {
            foreach (var option in NationalityOptions) option.RefreshDisplay();
            foreach (var option in IdentityTypeOptions) option.RefreshDisplay();
        };
    }

    /// <summary>
    /// Resolved through Res on every read, so the text reflects whatever language is current when
    /// the binding re-reads it.
    /// </summary>
    public override string Title => Res("Wiz_Step1_Title");

    public override string Subtitle => Res("Wiz_Step1_SubtitleVM");

    public override string HelpText => Res("Wiz_Step1_Help");

    /// <summary>
    /// FirstName "Ana" with an empty LastName gives "Ana " and is trimmed to "Ana"; with both empty
    /// the result is an empty string.
    /// </summary>
    public string FullName => (FirstName + " " + LastName).Trim();
    /// <summary>
    /// Only an empty name yields "?"; a name that starts with a space yields that space.
    /// </summary>
    public string FirstInitial => !string.IsNullOrEmpty(FirstName) ? FirstName[0].ToString() : "?";

    /// <summary>
    /// Touched flags keep required-field errors hidden until the user has left the field or the
    /// whole step is checked.
    /// </summary>
    private bool _firstNameTouched;
    private bool _lastNameTouched;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FullName))]
    [NotifyPropertyChangedFor(nameof(FirstInitial))]
    [NotifyPropertyChangedFor(nameof(FirstNameError))]
    [NotifyPropertyChangedFor(nameof(HasFirstNameError))]
    private string _firstName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FullName))]
    [NotifyPropertyChangedFor(nameof(LastNameError))]
    [NotifyPropertyChangedFor(nameof(HasLastNameError))]
    private string _lastName = string.Empty;

    /// <summary>
    /// The error text ignores the touched flags; only HasFirstNameError and HasLastNameError are
    /// gated by them.
    /// </summary>
    public string FirstNameError => string.IsNullOrWhiteSpace(FirstName) ? Res("Wiz_FirstNameRequired") : string.Empty;
    public string LastNameError => string.IsNullOrWhiteSpace(LastName) ? Res("Wiz_LastNameRequired") : string.Empty;
    public bool HasFirstNameError => _firstNameTouched && !string.IsNullOrEmpty(FirstNameError);
    public bool HasLastNameError => _lastNameTouched && !string.IsNullOrEmpty(LastNameError);

    /// <summary>
    /// Only the Has… flag is raised, because the error text itself does not depend on touched
    /// state.
    /// </summary>
    public void MarkFirstNameTouched() { _firstNameTouched = true; OnPropertyChanged(nameof(HasFirstNameError)); }
    public void MarkLastNameTouched() { _lastNameTouched = true; OnPropertyChanged(nameof(HasLastNameError)); }

    [ObservableProperty]
    private string _dateOfBirth = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedGender))]
    private bool _isGenderMale;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedGender))]
    private bool _isGenderFemale;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedGender))]
    private bool _isGenderOther;

    /// <summary>
    /// The three gender flags are independent bools; if more than one is true, Male wins over
    /// Female, which wins over Other, and none set gives an empty string.
    /// </summary>
    public string SelectedGender =>
        IsGenderMale ? "Male" : IsGenderFemale ? "Female" : IsGenderOther ? "Other" : string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPhotoSet))]
    private string? _photoPath;

    [ObservableProperty]
    private bool _isUploadingPhoto;

    /// <summary>
    /// Any non-null path counts as set, including an empty string.
    /// </summary>
    public bool IsPhotoSet => PhotoPath != null;

    /// <summary>
    /// Cancelling the dialog returns with no state change. Otherwise the chosen file is uploaded
    /// and PhotoPath receives the returned URL, or the local file path when the service returns
    /// null or throws, so PhotoPath may hold either kind of value.
    /// </summary>
    [RelayCommand]
    private async Task UploadPhotoAsync()
    {
        var dlg = new OpenFileDialog
        {
            Title = "Select Employee Photo",
            Filter = "Image files (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png"
        };
        if (dlg.ShowDialog() != true) return;

        IsUploadingPhoto = true;
        try
        {
            var url = await _fileUploadService.UploadProfilePictureAsync(dlg.FileName);
            // Writes go through the WPF dispatcher so bound properties change on the UI thread,
            // whatever thread the continuation resumes on.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                PhotoPath = url ?? dlg.FileName);
        }
        catch
        {
            // Any upload exception is swallowed, and the local file is kept as the photo.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => PhotoPath = dlg.FileName);
        }
        finally
        {
            // Runs after both success and failure, so the busy indicator is always cleared.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => IsUploadingPhoto = false);
        }
    }

    [RelayCommand]
    private void ClearPhoto() => PhotoPath = null;

    [ObservableProperty]
    private string? _selectedNationality;

    [ObservableProperty]
    private string? _selectedIdentityType;

    [ObservableProperty]
    private LocalizedOption? _selectedNationalityOption;

    [ObservableProperty]
    private LocalizedOption? _selectedIdentityTypeOption;

    /// <summary>
    /// Trace: the user picks an option, this hook sets the guard and writes SelectedNationality,
    /// that hook sees the guard and returns, and the guard is cleared.
    /// </summary>
    partial void OnSelectedNationalityOptionChanged(LocalizedOption? value)
    {
        if (_syncingOptions) return;
        _syncingOptions = true;
        SelectedNationality = value is null ? null : (string)value.Value;
        _syncingOptions = false;
    }

    partial void OnSelectedNationalityChanged(string? value)
    {
        if (_syncingOptions) return;
        _syncingOptions = true;
        // A null or unrecognised string matches no option, so the option selection is cleared.
        SelectedNationalityOption = NationalityOptions.FirstOrDefault(o => (string)o.Value == value);
        _syncingOptions = false;
    }

    partial void OnSelectedIdentityTypeOptionChanged(LocalizedOption? value)
    {
        if (_syncingOptions) return;
        _syncingOptions = true;
        SelectedIdentityType = value is null ? null : (string)value.Value;
        _syncingOptions = false;
    }

    partial void OnSelectedIdentityTypeChanged(string? value)
    {
        if (_syncingOptions) return;
        _syncingOptions = true;
        SelectedIdentityTypeOption = IdentityTypeOptions.FirstOrDefault(o => (string)o.Value == value);
        _syncingOptions = false;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WorkEmailError))]
    [NotifyPropertyChangedFor(nameof(HasWorkEmailError))]
    private string _workEmail = string.Empty;

    private bool _workEmailTouched;
    private bool _phoneNumberTouched;
    private bool _emergencyNumberTouched;

    private static bool IsValidEmail(string? email)
    {
        if (string.IsNullOrWhiteSpace(email)) return false;
        var at = email.IndexOf('@');
        return at > 0 && at < email.Length - 1 && email.Contains('.', StringComparison.Ordinal);
    }

    public string WorkEmailError
    {
        get
        {
            // The required message takes precedence over the format message.
            if (string.IsNullOrWhiteSpace(WorkEmail)) return Res("Wiz_WorkEmailRequired");
            return IsValidEmail(WorkEmail) ? string.Empty : Res("Wiz_InvalidEmail");
        }
    }

    public bool HasWorkEmailError => _workEmailTouched && !string.IsNullOrEmpty(WorkEmailError);

    public void MarkWorkEmailTouched() { _workEmailTouched = true; OnPropertyChanged(nameof(HasWorkEmailError)); }

    /// <summary>
    /// Touches all five validated fields and raises each flag, so every current error shows at
    /// once.
    /// </summary>
    public void MarkAllStep1FieldsTouched()
    {
        _firstNameTouched = _lastNameTouched = _workEmailTouched = _phoneNumberTouched = _emergencyNumberTouched = true;
        OnPropertyChanged(nameof(HasFirstNameError));
        OnPropertyChanged(nameof(HasLastNameError));
        OnPropertyChanged(nameof(HasWorkEmailError));
        OnPropertyChanged(nameof(HasPhoneNumberError));
        OnPropertyChanged(nameof(HasEmergencyContactNumberError));
    }

    /// <summary>
    /// Only touched fields count, so call MarkAllStep1FieldsTouched first for a full check; this
    /// property raises no change notification of its own.
    /// </summary>
    public bool HasStep1ValidationErrors =>
        HasFirstNameError || HasLastNameError || HasWorkEmailError ||
        HasPhoneNumberError || HasEmergencyContactNumberError;

    /// <summary>
    /// PersonalEmail has no validation and no touched flag.
    /// </summary>
    [ObservableProperty]
    private string _personalEmail = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FullPhoneNumber))]
    [NotifyPropertyChangedFor(nameof(PhoneNumberError))]
    [NotifyPropertyChangedFor(nameof(HasPhoneNumberError))]
    private string _phoneNumber = string.Empty;

    public IReadOnlyList<Country> Countries => Country.All;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FullPhoneNumber))]
    [NotifyPropertyChangedFor(nameof(PhoneNumberError))]
    [NotifyPropertyChangedFor(nameof(HasPhoneNumberError))]
    private Country _selectedPhoneCountry = Country.Default;

    /// <summary>
    /// Recomputed through the notifications on both PhoneNumber and SelectedPhoneCountry, since the
    /// composed number depends on both.
    /// </summary>
    public string FullPhoneNumber => PhoneNumberHelper.Compose(SelectedPhoneCountry, PhoneNumber);
    public string FullEmergencyNumber => PhoneNumberHelper.Compose(SelectedEmergencyCountry, EmergencyContactNumber);

    /// <summary>
    /// A null result from GetValidationError means valid and is mapped to an empty string, so the
    /// Has… checks can test for emptiness.
    /// </summary>
    public string PhoneNumberError =>
        PhoneNumberHelper.GetValidationError(SelectedPhoneCountry, PhoneNumber, Res("Wiz_InvalidPhone")) ?? string.Empty;
    public string EmergencyContactNumberError =>
        PhoneNumberHelper.GetValidationError(SelectedEmergencyCountry, EmergencyContactNumber, Res("Wiz_InvalidPhone")) ?? string.Empty;
    public bool HasPhoneNumberError => _phoneNumberTouched && !string.IsNullOrEmpty(PhoneNumberError);
    public bool HasEmergencyContactNumberError => _emergencyNumberTouched && !string.IsNullOrEmpty(EmergencyContactNumberError);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FullEmergencyNumber))]
    [NotifyPropertyChangedFor(nameof(EmergencyContactNumberError))]
    [NotifyPropertyChangedFor(nameof(HasEmergencyContactNumberError))]
    private string _emergencyContactNumber = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FullEmergencyNumber))]
    [NotifyPropertyChangedFor(nameof(EmergencyContactNumberError))]
    [NotifyPropertyChangedFor(nameof(HasEmergencyContactNumberError))]
    private Country _selectedEmergencyCountry = Country.Default;

    [ObservableProperty]
    private string _location = string.Empty;

    [ObservableProperty]
    private string _idNumber = string.Empty;

    /// <summary>
    /// Touched flags are cleared first, so the notifications raised by blanking each field report
    /// no errors on the empty form.
    /// </summary>
    public void Reset()
    {
        _firstNameTouched = _lastNameTouched = _workEmailTouched = _phoneNumberTouched = _emergencyNumberTouched = false;
        FirstName = string.Empty;
        LastName = string.Empty;
        DateOfBirth = string.Empty;
        IsGenderMale = false;
        IsGenderFemale = false;
        IsGenderOther = false;
        PhotoPath = null;
        WorkEmail = string.Empty;
        PersonalEmail = string.Empty;
        PhoneNumber = string.Empty;
        EmergencyContactNumber = string.Empty;
        SelectedPhoneCountry = Country.Default;
        SelectedEmergencyCountry = Country.Default;
        Location = string.Empty;
        // Nulling the strings runs their sync hooks, which also clear the matching option
        // selections.
        SelectedNationality = null;
        SelectedIdentityType = null;
        IdNumber = string.Empty;
    }
}
