/*
 * Runs the desktop login as two steps: in online mode the user first validates a tenant domain and
 * then enters credentials, while standalone mode skips the tenant step and takes the domain from
 * configuration, the saved session or the local setup status. A successful validation sets
 * IsTenantValid and _tenantName, and LoginAsync and OpenForgotPassword both require them. After
 * login, RouteAfterLoginAsync asks the session manager whether company setup is complete, then
 * navigates to the shell (after applying saved language and theme) or to company setup. Any edit
 * to TenantDomain clears the validation state, so a changed domain must be validated again.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels;

/// <summary>
/// Desktop shell login — uses shared ISessionManager.
///
/// Flow: tenant domain validation → credentials → Shell.
/// </summary>
public partial class ShellLoginViewModel : ObservableObject
{
    private readonly ISessionManager _sessionManager;
    private readonly INavigationService _navigationService;
    private readonly ISettingsService _settingsService;
    private readonly AppConfiguration _configuration;
    private readonly IStandaloneSetupClient _setupClient;
    private readonly IConnectionModeService _connectionModeService;

    public ShellLoginViewModel(
        ISessionManager sessionManager,
        INavigationService navigationService,
        ISettingsService settingsService,
        AppConfiguration configuration,
        IStandaloneSetupClient setupClient,
        IConnectionModeService connectionModeService,
        IAuthService authService)
    {
        _sessionManager        = sessionManager;
        _navigationService     = navigationService;
        _settingsService       = settingsService;
        _configuration         = configuration;
        _setupClient           = setupClient;
        _connectionModeService = connectionModeService;
        // authService is not kept in a field; the forgot-password view model is its only user.
        ForgotPassword         = new ForgotPasswordViewModel(authService);
        IsStandaloneMode       = connectionModeService.IsStandalone;

        // CurrentFlow is recomputed from the culture, and TenantStatus is rebuilt because it is
        // formatted from a localized resource string.
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(CurrentFlow));
            RefreshTenantStatus();
        };

        // Standalone — localhost only; never ask for an online server address.
        if (IsStandaloneMode)
        {
            // IsCredentialsStep is already true through IsStandaloneMode; this also keeps
            // ShowTenantDomainStep false.
            IsTenantStep = false;
            // A configured domain wins, then the last session domain. If both are empty,
            // PrepareStandaloneLoginAsync asks the local setup client.
            TenantDomain = string.IsNullOrEmpty(configuration.TenantDomain)
                ? _sessionManager.CurrentTenantDomain ?? string.Empty
                : configuration.TenantDomain;
            // Fire-and-forget: the constructor returns before the lookup finishes, and
            // PrepareStandaloneLoginAsync catches its own exceptions.
            _ = PrepareStandaloneLoginAsync();
            return;
        }

        // Pre-fill last successful tenant domain.
        if (!string.IsNullOrEmpty(_sessionManager.CurrentTenantDomain))
        {
            TenantDomain = _sessionManager.CurrentTenantDomain;
            // Fire-and-forget revalidation. On success it moves straight to the credentials step;
            // on failure in online mode it stays silent.
            _ = ValidateSavedTenantAsync();
        }
    }

    // ── Observable properties ─────────────────────────────────────────────────

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string _tenantDomain = string.Empty;

    /// <summary>
    /// Username and Password notify LoginCommand so CanLogin is re-evaluated on each keystroke.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string _username = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string _password = string.Empty;

    [ObservableProperty] private string _errorMessage   = string.Empty;
    [ObservableProperty] private bool   _hasLoginError;
    [ObservableProperty] private bool   _rememberMe;
    [ObservableProperty] private bool   _isLoading;
    [ObservableProperty] private string _tenantStatus   = string.Empty;
    [ObservableProperty] private bool   _isTenantValid;

    /// <summary>
    /// True when showing the tenant-domain step (first screen).
    /// False when showing the credentials step (second screen).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCredentialsStep))]
    [NotifyPropertyChangedFor(nameof(ShowTenantDomainStep))]
    private bool _isTenantStep = true;
    public ForgotPasswordViewModel ForgotPassword { get; }
    /// <summary>
    /// Standalone mode always shows credentials; online mode shows them only after IsTenantStep
    /// turns false.
    /// </summary>
    public bool IsCredentialsStep => IsStandaloneMode || !IsTenantStep;
    public bool ShowTenantDomainStep => !IsStandaloneMode && IsTenantStep;
    public bool IsStandaloneMode { get; }
    public bool IsCloudMode => !IsStandaloneMode;

    [RelayCommand]
    private void SelectThisPc()
    {
        // IsStandaloneMode is fixed at construction, so the switch itself is left to the
        // connection mode service.
        if (IsStandaloneMode) return;
        _connectionModeService.SwitchToStandalone();
    }

    [RelayCommand]
    private void SelectOnlineServer()
    {
        if (IsCloudMode) return;
        _connectionModeService.SwitchToCloud();
    }
    private string _tenantName = string.Empty;
    /// <summary>
    /// Only "ar-EG" gives right-to-left; "ar-SA", which MapLanguageToCulture can produce, stays
    /// left-to-right here.
    /// </summary>
    public FlowDirection CurrentFlow =>
        LocalizationManager.CurrentCulture == "ar-EG" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
    private static string Localized(string key)
    {
        // Falls back to the key itself when there is no application, the resource is missing or it
        // is not a string.
        return System.Windows.Application.Current?.Resources[key] as string ?? key;
    }

    [RelayCommand]
    private void ToggleLanguage()
    {
        // Any culture other than "ar-EG", for example "fr-FR", switches to "ar-EG".
        LocalizationManager.SetLanguage(
            LocalizationManager.CurrentCulture == "ar-EG" ? "en-US" : "ar-EG");
    }

    // ── Tenant validation ─────────────────────────────────────────────────────

    /// <summary>
    /// Called whenever TenantDomain changes — clear prior validation on edit.
    /// </summary>
    partial void OnTenantDomainChanged(string value)
    {
        // Also runs on programmatic sets in the constructor and PrepareStandaloneLoginAsync, which
        // is why those paths validate again afterwards.
        IsTenantValid        = false;
        _tenantName          = string.Empty;
        TenantStatus         = string.Empty;
        HasLoginError        = false;
        ErrorMessage         = string.Empty;
    }

    /// <summary>
    /// Validates the entered tenant domain against the tenant-lookup API then
    /// advances to the credentials step.
    /// </summary>
    [RelayCommand]
    private async Task ValidateTenantAsync()
    {
        HasLoginError = false;
        ErrorMessage  = string.Empty;

        if (string.IsNullOrWhiteSpace(TenantDomain))
        {
            ErrorMessage  = Localized("Login_ErrDomainRequired");
            HasLoginError = true;
            return;
        }

        IsLoading    = true;
        TenantStatus = Localized("Login_Validating");

        try
        {
            // Expired tenants are rejected on this manual path.
            var result = await _sessionManager.ValidateTenantAsync(TenantDomain, allowExpired: false);
            if (result.IsValid)
            {
                _tenantName = result.TenantName ?? string.Empty;
                IsTenantValid = true;
                RefreshTenantStatus();
                IsTenantStep = false;
            }
            else
            {
                TenantStatus  = string.Empty;
                IsTenantValid = false;
                ErrorMessage  = result.ErrorMessage ?? Localized("Login_ErrInvalidDomain");
                HasLoginError = true;
            }
        }
        catch (Exception ex)
        {
            TenantStatus  = string.Empty;
            IsTenantValid = false;
            // The Login_ErrConnection resource is used as a format string, with the exception
            // message as argument {0}.
            ErrorMessage  = string.Format(Localized("Login_ErrConnection"), ex.Message);
            HasLoginError = true;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>Silently revalidate a pre-filled saved tenant (no user feedback on failure).</summary>
    private async Task ValidateSavedTenantAsync()
    {
        try
        {
            // allowExpired equals IsStandaloneMode, so a saved tenant with an expired license is
            // accepted only in standalone mode, where the notice below is shown.
            var result = await _sessionManager.ValidateTenantAsync(TenantDomain, IsStandaloneMode);
            if (result.IsValid)
            {
                // Falls back to the domain as display name, whereas ValidateTenantAsync falls back
                // to an empty name.
                _tenantName = result.TenantName ?? TenantDomain;
                IsTenantValid = true;
                RefreshTenantStatus();
                if (result.IsExpired)
                    TenantStatus = string.Format(Localized("Login_ConnectedTo"), _tenantName) + " — license expired. Sign in to apply a new key in Settings.";

                IsTenantStep  = false;   // skip tenant step when restoring a valid session
            }
            else if (IsStandaloneMode)
            {
                // Only standalone mode reports the failure; online mode leaves the user on the
                // tenant step with the domain pre-filled.
                ErrorMessage  = result.ErrorMessage ?? Localized("Login_ErrInvalidDomain");
                HasLoginError = true;
            }
        }
        catch (Exception)
        {
            // Network unavailable — stay on tenant step; user will retry manually
        }
    }
    /// <summary>
    /// Writes only when valid with a non-empty name; otherwise TenantStatus keeps its current text.
    /// </summary>
    private void RefreshTenantStatus()
    {
        if (IsTenantValid && !string.IsNullOrEmpty(_tenantName))
            TenantStatus = string.Format(Localized("Login_ConnectedTo"), _tenantName);
    }

    private async Task PrepareStandaloneLoginAsync()
    {
        try
        {
            if (string.IsNullOrWhiteSpace(TenantDomain))
            {
                // The status may be null. Its domain is used only when non-blank, and assigning it
                // resets validation through OnTenantDomainChanged.
                var status = await _setupClient.GetStatusAsync();
                if (!string.IsNullOrWhiteSpace(status?.TenantDomain))
                    TenantDomain = status!.TenantDomain!;
            }

            if (string.IsNullOrWhiteSpace(TenantDomain))
            {
                // Unlike the other messages, this one is not localized.
                ErrorMessage = "No local company was found. Restart the local API and try again.";
                HasLoginError = true;
                return;
            }

            // ValidateSavedTenantAsync catches its own exceptions, so the catch below mainly
            // covers GetStatusAsync failures.
            await ValidateSavedTenantAsync();
        }
        catch
        {
            // Keep the window open; login retries the local preparation if needed.
        }
    }

    [RelayCommand]
    private void BackToTenant()
    {
        // Standalone mode has no tenant step to return to.
        if (IsStandaloneMode) return;

        IsTenantStep  = true;
        HasLoginError = false;
        ErrorMessage  = string.Empty;
    }

    /// <summary>
    /// Tenant validity is not part of CanLogin; LoginAsync checks it after the button is pressed.
    /// </summary>
    private bool CanLogin() =>
        !string.IsNullOrWhiteSpace(Username) &&
        !string.IsNullOrWhiteSpace(Password) &&
        !IsLoading;

    [RelayCommand(CanExecute = nameof(CanLogin))]
    private async Task LoginAsync()
    {
        HasLoginError = false;
        ErrorMessage  = string.Empty;

        // Repeats the CanLogin checks so direct invocation still gets a localized message.
        if (string.IsNullOrWhiteSpace(Username))
        {
            ErrorMessage  = Localized("Login_ErrUsernameRequired");
            HasLoginError = true;
            return;
        }
        if (string.IsNullOrWhiteSpace(Password))
        {
            ErrorMessage  = Localized("Login_ErrPasswordRequired");
            HasLoginError = true;
            return;
        }
        if (!IsTenantValid)
        {
            // Standalone mode retries the local company lookup before giving up.
            if (IsStandaloneMode)
                await PrepareStandaloneLoginAsync();

            if (!IsTenantValid)
            {
                ErrorMessage  = Localized("Login_ErrValidateDomainFirst");
                HasLoginError = true;
                return;
            }
        }

        IsLoading = true;

        try
        {
            var result = await _sessionManager.LoginAsync(Username, Password);

            if (result.Success)
            {
                // IsLoading stays true until the finally block, which runs after navigation has
                // been requested.
                await RouteAfterLoginAsync();
                return;
            }

            ErrorMessage  = result.ErrorMessage ?? Localized("Login_ErrLoginFailed");
            HasLoginError = true;
        }
        catch (Exception ex)
        {
            ErrorMessage  = string.Format(Localized("Login_ErrGeneric"), ex.Message);
            HasLoginError = true;
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task RouteAfterLoginAsync()
    {
        try
        {
            // Any exception from the setup check or from navigating to setup falls through to the
            // shell. ApplyCompanySettingsAsync swallows its own failures.
            if (await _sessionManager.IsCompanySetupCompleteAsync())
            {
                await ApplyCompanySettingsAsync();
                _navigationService.NavigateTo<ShellViewModel>();
            }
            else
            {
                _navigationService.NavigateTo<CompanySetupViewModel>();
            }
        }
        catch
        {
            _navigationService.NavigateTo<ShellViewModel>();
        }
    }

    private async Task ApplyCompanySettingsAsync()
    {
        try
        {
            var company = await _settingsService.GetGeneralSettingsAsync();
            if (company is null) return;

            // For example, "Arabic" maps to "ar-EG", and an unlisted value such as "Italian" maps
            // to "en-US".
            LocalizationManager.SetLanguage(MapLanguageToCulture(company.Language));
            ThemeManager.SetTheme(company.Theme);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Accepts display names, short names or culture codes. Null, empty and unknown values all
    /// yield "en-US".
    /// </summary>
    private static string MapLanguageToCulture(string? language) => language switch
    {
        null or "" => "en-US",
        "English (United States)" or "en-US" or "English" => "en-US",
        "Arabic (Saudi Arabia)" or "ar-SA" => "ar-SA",
        "Arabic (Egypt)" or "ar-EG" or "Arabic" => "ar-EG",
        "French" or "fr-FR" => "fr-FR",
        "German" or "de-DE" => "de-DE",
        "Spanish" or "es-ES" => "es-ES",
        _ => "en-US"
    };
    // ── Navigation ────────────────────────────────────────────────────────────
    [RelayCommand]
    private void OpenForgotPassword()
    {
        ErrorMessage = string.Empty;
        HasLoginError = false;
        // Requires a validated tenant. Username may still be empty and is passed only as a
        // pre-fill.
        if (!IsTenantValid)
        {
            ErrorMessage = Localized("Login_ErrValidateDomainFirst");
            HasLoginError = true;
            return;
        }
        ForgotPassword.Open(Username);
    }
}
