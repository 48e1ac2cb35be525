/*
 * A settings tab view model that loads company-wide general settings, lets the user edit them, and
 * saves or reverts them. LoadAsync fills the observable properties and snapshots them into the
 * _orig* fields. HasChanges compares the live values against that snapshot, and the
 * OnPropertyChanged override keeps HasChanges and the Save command's enabled state current after
 * every edit. Save, Cancel and the logo and favicon uploads all go through the same snapshot. A
 * successful save, including the one triggered after each upload, re-snapshots so the form reads
 * as unchanged again.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using HRSystem.Application.DTOs;
using HRSystem.Client.Models;
using HRSystem.Client.Helpers;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels.Pages;

public partial class GeneralSettingsTabViewModel : ObservableObject
{
    private readonly ISettingsService _settingsService;
    private readonly IFileUploadService _fileUploadService;
    private readonly IFileDialogService _fileDialogService;
    private readonly INotificationService _notifications;
    private readonly IConnectionModeService _connectionModeService;
    private readonly ICompanyTimeService _companyTime;
    private readonly ISessionManager _sessionManager;

    /// <summary>
    /// These read the connection service on every access, so they report the current mode whenever
    /// they are evaluated.
    /// </summary>
    public bool IsStandaloneConnection => _connectionModeService.IsStandalone;
    public bool IsCloudConnection => !_connectionModeService.IsStandalone;
    /// <summary>
    /// Evaluated on every access against the current session user; Save and the asset uploads check
    /// it and return silently when it is false.
    /// </summary>
    public bool CanUpdateSettings => PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Settings", "Update");

    [ObservableProperty] private string? _logoUrl;
    [ObservableProperty] private string? _faviconUrl;
    [ObservableProperty] private bool _isRTLEnabled;

    // ── originals for HasChanges ─────────────────────────────────────
    private string _origCompanyName = string.Empty;
    private string _origLanguage = string.Empty;
    private string _origTimezone = string.Empty;
    private string _origDateFormat = string.Empty;
    private bool _origIsTimeFormat12Hour;
    private bool _origIsRTLEnabled;
    private string _origLandingPage = string.Empty;
    /// <summary>
    /// Theme and currency defaults match the property defaults. Other originals start empty or
    /// false, so until LoadAsync captures real values, HasChanges is true (for example, "" against
    /// "English (United States)").
    /// </summary>
    private string _origTheme = "Light";
    private string _origCurrency = "EGP";
    private string? _origLogoUrl;
    private string? _origFaviconUrl;

    /// <summary>
    /// Compares current values by value against the last snapshot. Editing a field and then typing
    /// the old value back makes this false again.
    /// </summary>
    public bool HasChanges =>
        _origCompanyName != CompanyName ||
        _origLanguage != SelectedLanguage ||
        _origTimezone != SelectedTimezone ||
        _origDateFormat != SelectedDateFormat ||
        _origIsTimeFormat12Hour != IsTimeFormat12Hour ||
        _origIsRTLEnabled != IsRTLEnabled ||
        _origLandingPage != SelectedLandingPage ||
        _origTheme != SelectedTheme ||
        _origCurrency != SelectedCurrency ||
        _origLogoUrl != LogoUrl ||
        _origFaviconUrl != FaviconUrl;

    // ── observable properties ────────────────────────────────────────

    [ObservableProperty] private string _companyName = string.Empty;

    [ObservableProperty] private string _selectedLanguage = "English (United States)";

    [ObservableProperty] private string _selectedTimezone = string.Empty;

    [ObservableProperty] private string _selectedDateFormat = "DD MMM YYYY";

    /// <summary>Fixed catalog of supported timezones.</summary>
    public IReadOnlyList<AppTimeZone> TimeZones { get; } = AppTimeZone.All;

    [ObservableProperty] private string _selectedCurrency = "EGP";

    /// <summary>Fixed catalog of supported currencies.</summary>
    public IReadOnlyList<Currency> Currencies { get; } = Currency.All;

    /// <summary>
    /// Stored as a bool but persisted as the string "12" or "24"; LoadAsync and SaveAsync do the
    /// conversion.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTimeFormat24Hour))]
    private bool _isTimeFormat12Hour = true;
    public bool IsTimeFormat24Hour => !IsTimeFormat12Hour;

    [ObservableProperty] private string _selectedLandingPage = "Executive Dashboard";

    [ObservableProperty] private string _selectedTheme = "Light";

    /// <summary>
    /// Applies the theme as soon as the selection changes, so picking a theme or cancelling back to
    /// the original previews it live. Names that don't parse as AppTheme are still stored but
    /// change nothing on screen.
    /// </summary>
    partial void OnSelectedThemeChanged(string value)
    {
        if (Enum.TryParse<AppTheme>(value, out var theme))
            ThemeManager.SetTheme(theme);
    }

    // ── static collections for ComboBoxes ─────────────────────────────

    public IEnumerable<string> Languages { get; } = new[]
    {
        "English (United States)",
        "Arabic (Saudi Arabia)",
        "Arabic (Egypt)",
        "French",
        "German",
        "Spanish"
    };

    public IEnumerable<string> DateFormats { get; } = new[]
    {
        "DD MMM YYYY",
        "MM/DD/YYYY",
        "DD/MM/YYYY",
        "YYYY-MM-DD"
    };

    /// <summary>
    /// Each option pairs a stored value with a localization key. SelectedLandingPage holds the
    /// stored value, such as "Payroll".
    /// </summary>
    public IReadOnlyList<LocalizedOption> LandingPages { get; } =
    [
        new("Executive Dashboard", "Settings_LandingExecDashboard"),
        new("Employee Directory", "Settings_LandingEmployeeDir"),
        new("Attendance", "Settings_LandingAttendance"),
        new("Payroll", "Settings_LandingPayroll"),
        new("Recruitment", "Settings_LandingRecruitment"),
    ];

    // ── constructor ──────────────────────────────────────────────────

    public GeneralSettingsTabViewModel(
        ISettingsService settingsService,
        IFileUploadService fileUploadService,
        IFileDialogService fileDialogService,
        INotificationService notifications,
        IConnectionModeService connectionModeService,
        ICompanyTimeService companyTime,
        ISessionManager sessionManager)
    {
        _settingsService = settingsService;
        _fileUploadService = fileUploadService;
        _fileDialogService = fileDialogService;
        _notifications = notifications;
        _connectionModeService = connectionModeService;
        _companyTime = companyTime;
        _sessionManager = sessionManager;

        // Refreshes the landing-page option labels when the UI language changes, so their
        // displayed text follows the new language.
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            foreach (var option in LandingPages)
                option.RefreshDisplay();
        };
    }

    [RelayCommand]
    private void SelectThisPcConnection()
    {
        // Already in the chosen mode, so no switch is requested.
        if (_connectionModeService.IsStandalone)
            return;

        _connectionModeService.SwitchToStandalone();
    }

    [RelayCommand]
    private void SelectOnlineServerConnection()
    {
        if (!_connectionModeService.IsStandalone)
            return;

        _connectionModeService.SwitchToCloud();
    }

    // ── load ──
    public async Task LoadAsync()
    {
        try
        {
            var data = await _settingsService.GetGeneralSettingsAsync();
            // A null result leaves the form and the snapshot untouched.
            if (data is null) return;

            CompanyName = data.Name;
            SelectedLanguage = data.Language;
            // Resolve the stored zone to a canonical id.
            SelectedTimezone = _companyTime.Resolve(data.TimeZone).Id;
            SelectedDateFormat = data.DateFormat;
            // Currency is normalized and the timezone is resolved before the snapshot is taken. A
            // stored value that differs only in form from its canonical one therefore does not
            // count as a change.
            SelectedCurrency = Currency.NormalizeCode(data.Currency);
            // Only the exact string "12" selects 12-hour; any other value, including null, shows
            // 24-hour.
            IsTimeFormat12Hour = data.TimeFormat == "12";
            IsRTLEnabled = data.IsRTLEnabled;
            SelectedLandingPage = data.LandingPage;
            SelectedTheme = data.Theme;
            LogoUrl = data.LogoUrl;
            FaviconUrl = data.FaviconUrl;

            // Taken only after every property is set, so the field-by-field notifications fired
            // above are compared against the old snapshot and then cleared by the one below.
            CaptureOriginals();
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Error", $"Failed to load general settings: {ex.Message}");
        }
    }

    /// <summary>
    /// Writes plain fields and raises no notifications, so callers must raise HasChanges and
    /// refresh SaveCommand themselves afterwards.
    /// </summary>
    private void CaptureOriginals()
    {
        _origCompanyName = CompanyName;
        _origLanguage = SelectedLanguage;
        _origTimezone = SelectedTimezone;
        _origDateFormat = SelectedDateFormat;
        _origCurrency = SelectedCurrency;
        _origIsTimeFormat12Hour = IsTimeFormat12Hour;
        _origIsRTLEnabled = IsRTLEnabled;
        _origLandingPage = SelectedLandingPage;
        _origTheme = SelectedTheme;
        _origLogoUrl = LogoUrl;
        _origFaviconUrl = FaviconUrl;
    }

    // ── notify HasChanges when any tracked property changes ──
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // The guard stops recursion: raising HasChanges comes back through this override, and
        // without the check it would call itself endlessly. Every other property change, including
        // derived ones like IsTimeFormat24Hour, re-evaluates HasChanges and Save's enabled state.
        if (e.PropertyName != nameof(HasChanges))
        {
            OnPropertyChanged(nameof(HasChanges));
            SaveCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Bound with a string parameter; "12" selects 12-hour and anything else selects 24-hour.
    /// </summary>
    [RelayCommand]
    private void SelectTimeFormat(string format) => IsTimeFormat12Hour = format == "12";

    [RelayCommand]
    private void SelectTheme(string theme) => SelectedTheme = theme;

    [RelayCommand]
    private async Task ReplaceLogo()
    {
        // The lambda decides which property receives the uploaded path, so one helper serves both
        // the logo and the favicon.
        await UploadCompanyAssetAsync(
            title: "Select Company Logo",
            filter: "Image files (*.png;*.jpg;*.jpeg;*.gif;*.webp)|*.png;*.jpg;*.jpeg;*.gif;*.webp",
            applyUrl: url => LogoUrl = url);
    }

    [RelayCommand]
    private async Task UploadFavicon()
    {
        await UploadCompanyAssetAsync(
            title: "Select Favicon",
            filter: "Icon/Image files (*.ico;*.png;*.jpg;*.jpeg;*.webp)|*.ico;*.png;*.jpg;*.jpeg;*.webp",
            applyUrl: url => FaviconUrl = url);
    }

    /// <summary>
    /// Enabled only while HasChanges is true; the override above keeps that state refreshed.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasChanges))]
    private async Task Save()
    {
        if (!CanUpdateSettings)
            return;

        bool success = await SaveAsync();
        if (success)
        {
            // Re-snapshots so HasChanges becomes false and the Save button disables. When
            // SaveAsync fails, the edits stay pending so the user can retry or cancel.
            CaptureOriginals();
            OnPropertyChanged(nameof(HasChanges));
            SaveCommand.NotifyCanExecuteChanged();
            _notifications.ShowSuccess("Saved", "General settings have been saved.");
        }
    }

    /// <summary>
    /// Assigning the originals back triggers the usual change hooks, so the theme is re-applied and
    /// HasChanges drops to false.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        CompanyName = _origCompanyName;
        SelectedLanguage = _origLanguage;
        SelectedTimezone = _origTimezone;
        SelectedDateFormat = _origDateFormat;
        SelectedCurrency = _origCurrency;
        IsTimeFormat12Hour = _origIsTimeFormat12Hour;
        IsRTLEnabled = _origIsRTLEnabled;
        SelectedLandingPage = _origLandingPage;
        SelectedTheme = _origTheme;
        LogoUrl = _origLogoUrl;
        FaviconUrl = _origFaviconUrl;
    }

    public async Task<bool> SaveAsync()
    {
        try
        {
            // Settings are fetched fresh because the update DTO needs fields this tab does not
            // edit. Those fields are copied from the server copy, and only the fields shown here
            // take the form's values.
            var data = await _settingsService.GetGeneralSettingsAsync();
            if (data is null) return false;

            // TimeFormat is converted back from the bool: true gives "12", false gives "24".
            var dto = new UpdateCompanyProfileDto(
                Name: CompanyName,
                LegalName: data.LegalName,
                TaxId: data.TaxId,
                RegistrationNumber: data.RegistrationNumber,
                Industry: data.Industry,
                Address: data.Address,
                City: data.City,
                State: data.State,
                Country: data.Country,
                PostalCode: data.PostalCode,
                Phone: data.Phone,
                Email: data.Email,
                Website: data.Website,
                LogoUrl: LogoUrl,
                FaviconUrl: FaviconUrl,
                Currency: SelectedCurrency,
                TimeZone: SelectedTimezone,
                DateFormat: SelectedDateFormat,
                FiscalYearStartMonth: data.FiscalYearStartMonth,
                Language: SelectedLanguage,
                TimeFormat: IsTimeFormat12Hour ? "12" : "24",
                IsRTLEnabled: IsRTLEnabled,
                LandingPage: SelectedLandingPage,
                Theme: SelectedTheme
            );

            var result = await _settingsService.UpdateGeneralSettingsAsync(dto);
            // A null result means the update did not succeed; false is returned with no
            // notification. The company clock's zone changes only after a successful save.
            if (result is not null)
            {
                // Keep the display clock in sync with the saved zone.
                _companyTime.SetTimeZone(SelectedTimezone);
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            _notifications.ShowError("Error", $"Failed to save general settings: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Shared by both upload commands: pick a file, upload it, put its returned path into the form,
    /// then save.
    /// </summary>
    private async Task UploadCompanyAssetAsync(string title, string filter, Action<string> applyUrl)
    {
        if (!CanUpdateSettings)
            return;

        // An empty or cancelled selection ends the flow with no message.
        var selectedFilePath = _fileDialogService.ShowOpenFileDialog(new OpenFileDialogOptions(title, filter, true));
        if (string.IsNullOrWhiteSpace(selectedFilePath))
            return;

        try
        {
            // The returned path is used as the new URL as is. An empty result is reported as a
            // failed upload and the form is left unchanged.
            var uploadedRelativePath = await _fileUploadService.UploadFileAsync(selectedFilePath, "company-assets");
            if (string.IsNullOrWhiteSpace(uploadedRelativePath))
            {
                _notifications.ShowError("Upload Failed", "Failed to upload selected image.");
                return;
            }

            applyUrl(uploadedRelativePath);
            // Saves every current form value, not just the new image, so any other pending edits
            // are saved along with it. When the save fails, the new URL stays in the form as an
            // unsaved change.
            var success = await SaveAsync();
            if (!success)
                return;

            // Same re-snapshot step as Save, so the freshly saved image no longer counts as a
            // change.
            CaptureOriginals();
            OnPropertyChanged(nameof(HasChanges));
            SaveCommand.NotifyCanExecuteChanged();
            _notifications.ShowSuccess("Uploaded", "Image uploaded and saved successfully.");
        }
        catch (Exception ex)
        {
            // Covers failures from the upload call and from applying the path. SaveAsync catches
            // and reports its own errors, so a save failure never reaches this block.
            _notifications.ShowError("Upload Failed", $"Failed to upload image: {ex.Message}");
        }
    }
}
