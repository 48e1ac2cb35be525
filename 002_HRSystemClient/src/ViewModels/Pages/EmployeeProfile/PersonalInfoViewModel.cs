/*
 * Holds the editable personal-information fields of one employee and keeps each enum or string
 * value in step with the localized option object that a picker binds to. ApplyFromDto fills every
 * field from an EmployeeDto, showing the date of birth as "MMM dd, yyyy" text and splitting stored
 * phone numbers into a country and a local part. Each pair of value and option properties is kept
 * in step by partial change hooks that share one _syncingOptions guard. Phone errors are computed
 * on read but stay hidden until MarkPhoneFieldsTouched runs. A language change refreshes the
 * display text of every option list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.Utilities;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.EmployeeProfile
{
    /// <summary>
    /// Personal Information form data for the Edit Employee page.
    /// </summary>
    public partial class PersonalInfoViewModel : ObservableObject
    {
        /// <summary>
        /// Each option's Value is a boxed Gender, and the sync hooks cast it back with
        /// (Gender)o.Value, so any entry added here must also carry a Gender value.
        /// </summary>
        public ObservableCollection<LocalizedOption> GenderOptions { get; } = new()
        {
            new LocalizedOption(Gender.Male, "Wiz_Male"),
            new LocalizedOption(Gender.Female, "Wiz_Female"),
            new LocalizedOption(Gender.Other, "Wiz_Other")
        };

        /// <summary>
        /// Values are English nationality strings. ApplyFromDto matches them ignoring case, but
        /// OnSelectedNationalityChanged matches them with exact ==.
        /// </summary>
        public ObservableCollection<LocalizedOption> NationalityOptions { get; } = new()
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
            new LocalizedOption("Other", "Nat_Other")
        };

        public ObservableCollection<LocalizedOption> IdentityTypeOptions { get; } = new()
        {
            new LocalizedOption(IdentityType.NationalId, "IdType_NationalId"),
            new LocalizedOption(IdentityType.Passport, "IdType_Passport"),
            new LocalizedOption(IdentityType.DriversLicense, "IdType_DriversLicense"),
            new LocalizedOption(IdentityType.ResidencePermit, "IdType_ResidencePermit")
        };

        [ObservableProperty] private string _firstName = string.Empty;
        [ObservableProperty] private string _lastName = string.Empty;
        /// <summary>
        /// Held as display text rather than a date. ApplyFromDto writes it as "MMM dd, yyyy" with
        /// the invariant culture, so 5 March 1990 becomes "Mar 05, 1990".
        /// </summary>
        [ObservableProperty] private string _dateOfBirth = string.Empty;
        [ObservableProperty] private string _personalEmail = string.Empty;

        /// <summary>
        /// Holds either the national ID or the passport number, chosen in ApplyFromDto by the
        /// identity type.
        /// </summary>
        [ObservableProperty] private string _nationalId = string.Empty;

        /// <summary>
        /// Re-entrancy guard shared by all the sync hooks. While one hook sets the partner
        /// property, the partner's hook sees true and returns, which stops the two hooks from
        /// calling each other in a loop.
        /// </summary>
        private bool _syncingOptions;

        /// <summary>
        /// Each value property below has a matching option property, and the partial hooks near the
        /// end keep the two equal whichever one the view or code sets.
        /// </summary>
        [ObservableProperty] private Gender? _selectedGender;
        [ObservableProperty] private LocalizedOption? _selectedGenderOption;

        [ObservableProperty] private string? _selectedNationality;
        [ObservableProperty] private LocalizedOption? _selectedNationalityOption;

        [ObservableProperty] private IdentityType? _selectedIdentityType;
        [ObservableProperty] private LocalizedOption? _selectedIdentityTypeOption;
        [ObservableProperty] private string _workEmail = string.Empty;
        /// <summary>
        /// Changing the digits or the country re-raises the composed number, the error text and the
        /// error flag, so bound views never show a stale value.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FullWorkPhoneNumber))]
        [NotifyPropertyChangedFor(nameof(WorkPhoneError))]
        [NotifyPropertyChangedFor(nameof(HasWorkPhoneError))]
        private string _workPhoneNumber = string.Empty;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FullWorkPhoneNumber))]
        [NotifyPropertyChangedFor(nameof(WorkPhoneError))]
        [NotifyPropertyChangedFor(nameof(HasWorkPhoneError))]
        private Country _selectedWorkPhoneCountry = Country.Default;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FullPersonalPhoneNumber))]
        [NotifyPropertyChangedFor(nameof(PersonalPhoneError))]
        [NotifyPropertyChangedFor(nameof(HasPersonalPhoneError))]
        private string _personalPhoneNumber = string.Empty;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FullPersonalPhoneNumber))]
        [NotifyPropertyChangedFor(nameof(PersonalPhoneError))]
        [NotifyPropertyChangedFor(nameof(HasPersonalPhoneError))]
        private Country _selectedPersonalPhoneCountry = Country.Default;

        /// <summary>
        /// The initializer writes the field directly, so the change hook does not run.
        /// SelectedEmploymentStatusOption therefore stays null until the status changes or
        /// ApplyFromDto sets it.
        /// </summary>
        [ObservableProperty] private EmploymentStatus _selectedEmploymentStatus = EmploymentStatus.Active;
        [ObservableProperty] private LocalizedOption? _selectedEmploymentStatusOption;

        public ObservableCollection<LocalizedOption> EmploymentStatusOptions { get; } = new()
        {
            new LocalizedOption(EmploymentStatus.Active, "Status_Active"),
            new LocalizedOption(EmploymentStatus.Probation, "Status_Probation"),
            new LocalizedOption(EmploymentStatus.OnLeave, "Status_OnLeave"),
            new LocalizedOption(EmploymentStatus.Suspended, "Status_Suspended"),
            new LocalizedOption(EmploymentStatus.Terminated, "Status_Terminated"),
            new LocalizedOption(EmploymentStatus.Resigned, "Status_Resigned")
        };

        /// <summary>
        /// Values are the same English names as in Countries, and the country hooks match against
        /// them with exact string equality.
        /// </summary>
        public ObservableCollection<LocalizedOption> CountryOptions { get; } = new()
        {
            new LocalizedOption("Saudi Arabia", "Country_SaudiArabia"),
            new LocalizedOption("United Arab Emirates", "Country_UAE"),
            new LocalizedOption("Egypt", "Country_Egypt"),
            new LocalizedOption("Jordan", "Country_Jordan"),
            new LocalizedOption("United States", "Country_UnitedStates"),
            new LocalizedOption("United Kingdom", "Country_UnitedKingdom"),
            new LocalizedOption("Canada", "Country_Canada"),
            new LocalizedOption("Germany", "Country_Germany"),
            new LocalizedOption("France", "Country_France")
        };

        [ObservableProperty] private string _emergencyContactName = string.Empty;
        [ObservableProperty] private string _emergencyContactRelation = string.Empty;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FullEmergencyPhoneNumber))]
        [NotifyPropertyChangedFor(nameof(EmergencyPhoneError))]
        [NotifyPropertyChangedFor(nameof(HasEmergencyPhoneError))]
        private string _emergencyPhoneNumber = string.Empty;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FullEmergencyPhoneNumber))]
        [NotifyPropertyChangedFor(nameof(EmergencyPhoneError))]
        [NotifyPropertyChangedFor(nameof(HasEmergencyPhoneError))]
        private Country _selectedEmergencyPhoneCountry = Country.Default;

        [ObservableProperty] private string _streetAddress = string.Empty;
        [ObservableProperty] private string _city = string.Empty;
        [ObservableProperty] private string _stateProvince = string.Empty;
        [ObservableProperty] private string _zipCode = string.Empty;
        [ObservableProperty] private string _selectedCountry = string.Empty;
        [ObservableProperty] private LocalizedOption? _selectedCountryOption;

        public ObservableCollection<string> Countries { get; } = new()
        {
            "Saudi Arabia", "United Arab Emirates", "Egypt", "Jordan",
            "United States", "United Kingdom", "Canada", "Germany", "France"
        };

        public ObservableCollection<EmploymentStatus> EmploymentStatuses { get; } = new()
        {
            EmploymentStatus.Active,
            EmploymentStatus.Probation,
            EmploymentStatus.OnLeave,
            EmploymentStatus.Suspended,
            EmploymentStatus.Terminated,
            EmploymentStatus.Resigned
        };

        /// <summary>
        /// The lambda is static and gets the instance as self, so it captures nothing and calls
        /// RefreshLocalizedOptions on the live instance each time the language changes.
        /// </summary>
        public PersonalInfoViewModel()
        {
            // The static event holds only a weak reference to this instance, so the subscription
            // does not keep it alive.
            LocalizationManager.AddWeakLanguageChangedHandler(this, static self => self.RefreshLocalizedOptions());
        }

        /// <summary>
        /// The set of countries offered to the three phone-country pickers.
        /// </summary>
        public IReadOnlyList<Country> PhoneCountries => Country.All;

        /// <summary>
        /// Composed from the selected country and the local digits. The NotifyPropertyChangedFor
        /// attributes on both inputs keep these up to date.
        /// </summary>
        public string FullWorkPhoneNumber => PhoneNumberHelper.Compose(SelectedWorkPhoneCountry, WorkPhoneNumber);
        public string FullPersonalPhoneNumber => PhoneNumberHelper.Compose(SelectedPersonalPhoneCountry, PersonalPhoneNumber);
        public string FullEmergencyPhoneNumber => PhoneNumberHelper.Compose(SelectedEmergencyPhoneCountry, EmergencyPhoneNumber);

        /// <summary>
        /// The helper returns null for a valid number, and that becomes an empty string. Res falls
        /// back to the key itself when the resource is missing.
        /// </summary>
        public string WorkPhoneError =>
            PhoneNumberHelper.GetValidationError(SelectedWorkPhoneCountry, WorkPhoneNumber, Res("Wiz_InvalidPhone"))
            ?? string.Empty;

        public string PersonalPhoneError =>
            PhoneNumberHelper.GetValidationError(SelectedPersonalPhoneCountry, PersonalPhoneNumber, Res("Wiz_InvalidPhone"))
            ?? string.Empty;

        public string EmergencyPhoneError =>
            PhoneNumberHelper.GetValidationError(SelectedEmergencyPhoneCountry, EmergencyPhoneNumber, Res("Wiz_InvalidPhone"))
            ?? string.Empty;

        /// <summary>
        /// The touched flags are plain fields, so these flags only change when an error appears or
        /// MarkPhoneFieldsTouched runs. Code that changes a touched flag must raise the
        /// notifications by hand.
        /// </summary>
        public bool HasWorkPhoneError => _workPhoneTouched && !string.IsNullOrEmpty(WorkPhoneError);
        public bool HasPersonalPhoneError => _personalPhoneTouched && !string.IsNullOrEmpty(PersonalPhoneError);
        public bool HasEmergencyPhoneError => _emergencyPhoneTouched && !string.IsNullOrEmpty(EmergencyPhoneError);
        /// <summary>
        /// Computed when read. No property-changed notification is raised for it in this class.
        /// </summary>
        public bool HasPhoneValidationErrors =>
            HasWorkPhoneError || HasPersonalPhoneError || HasEmergencyPhoneError;

        /// <summary>
        /// Runs from the language-changed handler. The option instances stay the same, so current
        /// selections are kept and only their display text is updated.
        /// </summary>
        private void RefreshLocalizedOptions()
        {
            foreach (var option in GenderOptions) option.RefreshDisplay();
            foreach (var option in NationalityOptions) option.RefreshDisplay();
            foreach (var option in IdentityTypeOptions) option.RefreshDisplay();
            foreach (var option in EmploymentStatusOptions) option.RefreshDisplay();
            foreach (var option in CountryOptions) option.RefreshDisplay();
        }

        /// <summary>
        /// Set together by MarkPhoneFieldsTouched and cleared together at the end of ApplyFromDto.
        /// No field sets them one at a time.
        /// </summary>
        private bool _workPhoneTouched;
        private bool _personalPhoneTouched;
        private bool _emergencyPhoneTouched;

        /// <summary>
        /// Reveals any existing phone errors at once, for example before a save. It raises the
        /// notifications because the Has*Error properties are computed.
        /// </summary>
        public void MarkPhoneFieldsTouched()
        {
            _workPhoneTouched = true;
            _personalPhoneTouched = true;
            _emergencyPhoneTouched = true;
            OnPropertyChanged(nameof(HasWorkPhoneError));
            OnPropertyChanged(nameof(HasPersonalPhoneError));
            OnPropertyChanged(nameof(HasEmergencyPhoneError));
        }

        /// <summary>
        /// Rewrites typed dates into the display format, so "1990-03-05" becomes "Mar 05, 1990".
        /// Text that cannot be parsed is left exactly as typed.
        /// </summary>
        public void NormalizeDatesForSave()
        {
            // DOB only — hire date is not part of this page.
            DateOfBirth = NormalizeDateText(DateOfBirth) ?? DateOfBirth;
        }

        /// <summary>
        /// An empty value or the "—" placeholder returns null, which clears the date. Text that
        /// cannot be parsed, such as "13/45/2020", returns current, so a bad entry keeps the stored
        /// date.
        /// </summary>
        public static DateOnly? ResolveDateOfBirthForUpdate(string? text, DateOnly? current)
        {
            if (string.IsNullOrWhiteSpace(text) || text.Trim() == "—")
                return null;
            return ParseDate(text) ?? current;
        }


        /// <summary>
        /// Each value property is set before its option. Setting the value already runs its hook,
        /// which picks the option by exact match, so the explicit option assignment that follows
        /// usually changes nothing.
        /// </summary>
        public void ApplyFromDto(Application.DTOs.EmployeeDto dto)
        {
            FirstName = dto.FirstName;
            LastName = dto.LastName;
            DateOfBirth = dto.DateOfBirth?.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture) ?? string.Empty;
            PersonalEmail = dto.PersonalEmail ?? string.Empty;
            // For passports the passport number is preferred, and for all other types the national
            // ID is. Each falls back to the other field and then to an empty string.
            NationalId = dto.IdentityType == IdentityType.Passport
                ? (dto.PassportNumber ?? dto.NationalId ?? string.Empty)
                : (dto.NationalId ?? dto.PassportNumber ?? string.Empty);

            SelectedGender = dto.Gender;
            SelectedGenderOption = dto.Gender is null
                ? null
                : GenderOptions.FirstOrDefault(o => (Gender)o.Value == dto.Gender);

            // If the DTO holds "egyptian", the hook's exact match finds no option. The
            // case-insensitive lookup below then selects the "Egyptian" option, and its hook
            // rewrites SelectedNationality to "Egyptian".
            SelectedNationality = dto.Nationality;
            SelectedNationalityOption = string.IsNullOrWhiteSpace(dto.Nationality)
                ? null
                : NationalityOptions.FirstOrDefault(o =>
                    string.Equals((string)o.Value, dto.Nationality, StringComparison.OrdinalIgnoreCase));

            SelectedIdentityType = dto.IdentityType;
            SelectedIdentityTypeOption = dto.IdentityType is null
                ? null
                : IdentityTypeOptions.FirstOrDefault(o => (IdentityType)o.Value == dto.IdentityType);

            WorkEmail = dto.Email;
            // ParseStored splits a stored full number into a country and a local part. Each
            // assignment raises the error notifications, but the errors stay hidden because the
            // touched flags are cleared further down.
            var (workCountry, workPhone) = PhoneNumberHelper.ParseStored(dto.PhoneNumber);
            SelectedWorkPhoneCountry = workCountry;
            WorkPhoneNumber = workPhone;

            var (personalCountry, personalPhone) = PhoneNumberHelper.ParseStored(dto.MobileNumber);
            SelectedPersonalPhoneCountry = personalCountry;
            PersonalPhoneNumber = personalPhone;

            SelectedEmploymentStatus = dto.EmploymentStatus;
            SelectedEmploymentStatusOption = EmploymentStatusOptions
                .FirstOrDefault(o => (EmploymentStatus)o.Value == dto.EmploymentStatus);

            StreetAddress = dto.Address ?? string.Empty;
            City = dto.City ?? string.Empty;
            StateProvince = dto.State ?? string.Empty;
            ZipCode = dto.PostalCode ?? string.Empty;
            SelectedCountry = dto.Country ?? string.Empty;
            // A country that is not in CountryOptions leaves the option null, while
            // SelectedCountry keeps the stored text.
            SelectedCountryOption = CountryOptions
                .FirstOrDefault(o => (string)o.Value == SelectedCountry);

            EmergencyContactName = dto.EmergencyContactName ?? string.Empty;
            EmergencyContactRelation = dto.EmergencyContactRelation ?? string.Empty;
            var (emergencyCountry, emergencyPhone) = PhoneNumberHelper.ParseStored(dto.EmergencyContactPhone);
            SelectedEmergencyPhoneCountry = emergencyCountry;
            EmergencyPhoneNumber = emergencyPhone;

            // A freshly loaded record shows no phone errors until MarkPhoneFieldsTouched is called
            // again.
            _workPhoneTouched = false;
            _personalPhoneTouched = false;
            _emergencyPhoneTouched = false;
            OnPropertyChanged(nameof(HasWorkPhoneError));
            OnPropertyChanged(nameof(HasPersonalPhoneError));
            OnPropertyChanged(nameof(HasEmergencyPhoneError));
        }

        /// <summary>
        /// The generated setter calls this hook only when the value has actually changed. Every
        /// hook below follows the same set-guard, assign-partner, clear-guard pattern.
        /// </summary>
        partial void OnSelectedGenderChanged(Gender? value)
        {
            if (_syncingOptions) return;
            _syncingOptions = true;
            SelectedGenderOption = value is null
                ? null
                : GenderOptions.FirstOrDefault(o => (Gender)o.Value == value.Value);
            _syncingOptions = false;
        }

        partial void OnSelectedGenderOptionChanged(LocalizedOption? value)
        {
            if (_syncingOptions) return;
            _syncingOptions = true;
            // A null option, or one whose Value is not a Gender, clears the selection to null.
            SelectedGender = value?.Value is Gender gender ? gender : null;
            _syncingOptions = false;
        }

        partial void OnSelectedNationalityChanged(string? value)
        {
            if (_syncingOptions) return;
            _syncingOptions = true;
            // Exact, case-sensitive match. A value that differs only in case finds no option, and
            // the option becomes null.
            SelectedNationalityOption = string.IsNullOrWhiteSpace(value)
                ? null
                : NationalityOptions.FirstOrDefault(o => (string)o.Value == value);
            _syncingOptions = false;
        }

        partial void OnSelectedNationalityOptionChanged(LocalizedOption? value)
        {
            if (_syncingOptions) return;
            _syncingOptions = true;
            SelectedNationality = value is null ? null : (string)value.Value;
            _syncingOptions = false;
        }

        partial void OnSelectedIdentityTypeChanged(IdentityType? value)
        {
            if (_syncingOptions) return;
            _syncingOptions = true;
            SelectedIdentityTypeOption = value is null
                ? null
                : IdentityTypeOptions.FirstOrDefault(o => (IdentityType)o.Value == value.Value);
            _syncingOptions = false;
        }

        partial void OnSelectedIdentityTypeOptionChanged(LocalizedOption? value)
        {
            if (_syncingOptions) return;
            _syncingOptions = true;
            SelectedIdentityType = value?.Value is IdentityType identityType ? identityType : null;
            _syncingOptions = false;
        }

        partial void OnSelectedEmploymentStatusChanged(EmploymentStatus value)
        {
            if (_syncingOptions) return;
            _syncingOptions = true;
            SelectedEmploymentStatusOption = EmploymentStatusOptions
                .FirstOrDefault(o => (EmploymentStatus)o.Value == value);
            _syncingOptions = false;
        }

        partial void OnSelectedEmploymentStatusOptionChanged(LocalizedOption? value)
        {
            // A null option is ignored because EmploymentStatus cannot be null, so the status
            // keeps its previous value.
            if (_syncingOptions || value is null) return;
            _syncingOptions = true;
            SelectedEmploymentStatus = (EmploymentStatus)value.Value;
            _syncingOptions = false;
        }

        partial void OnSelectedCountryOptionChanged(LocalizedOption? value)
        {
            if (_syncingOptions) return;
            _syncingOptions = true;
            // A null option maps to an empty string, which keeps SelectedCountry non-null.
            SelectedCountry = value is null ? string.Empty : (string)value.Value;
            _syncingOptions = false;
        }

        partial void OnSelectedCountryChanged(string value)
        {
            if (_syncingOptions) return;
            _syncingOptions = true;
            SelectedCountryOption = CountryOptions.FirstOrDefault(o => (string)o.Value == value);
            _syncingOptions = false;
        }

        /// <summary>
        /// Blank text and the "—" placeholder come back unchanged, and so does text that ParseDate
        /// rejects, so the method only reformats dates it can read.
        /// </summary>
        private static string? NormalizeDateText(string? value)
        {
            if (string.IsNullOrWhiteSpace(value) || value.Trim() == "—") return value;
            var date = ParseDate(value);
            return date?.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture) ?? value;
        }

        /// <summary>
        /// Tries the listed formats first and then a general invariant-culture parse. For example,
        /// "3/5/1990" matches "M/d/yyyy" and gives 5 March 1990. Any time part is dropped when the
        /// result becomes a DateOnly.
        /// </summary>
        private static DateOnly? ParseDate(string? value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            var trimmed = value.Trim();
            if (DateTime.TryParseExact(
                    trimmed,
                    new[] { "MMM dd, yyyy", "MMMM dd, yyyy", "MM/dd/yyyy", "M/d/yyyy", "yyyy-MM-dd" },
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var parsed)
                || DateTime.TryParse(trimmed, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                return DateOnly.FromDateTime(parsed);
            }

            return null;
        }

        /// <summary>
        /// Looks the key up in the WPF application resources, which depend on a running
        /// Application. A missing or non-string entry returns the key itself.
        /// </summary>
        private static string Res(string key) =>
            System.Windows.Application.Current.Resources[key] as string ?? key;
    }
}
