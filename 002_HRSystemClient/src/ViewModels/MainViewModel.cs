/*
 * Decides at startup which screen the navigation service shows, and holds the state for the exit
 * dialog, the API-unavailable banner and the database-migration banner. InitializeAsync applies
 * the configuration. In standalone mode it polls the local API until it is healthy or 90 seconds
 * pass, confirms that setup has been done, and stores the tenant domain. It then restores the
 * session and routes to standalone setup, company setup, the shell or login. Navigation events
 * keep CurrentContent in step, a session start in standalone mode re-checks migrations, and a
 * session expiry returns to login; the retry and apply-migrations commands clear the banners and
 * run InitializeAsync again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Client.Services;
using HRSystem.Client.Helpers;

namespace HRSystem.Client.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private readonly INavigationService _navigationService;
    private readonly ISessionManager _sessionManager;
    private readonly ISettingsService _settingsService;
    private readonly AppConfiguration _configuration;
    private readonly IApiConnectionService _apiConnectionService;
    private readonly IStandaloneSetupClient _standaloneSetupClient;
    private readonly ITenantService _tenantService;
    private readonly IConnectionModeService _connectionModeService;
    private readonly ICompanyTimeService _companyTime;

    [ObservableProperty]
    private object? _currentContent;

    [ObservableProperty]
    private bool _isExitConfirmOpen;

    [ObservableProperty]
    private bool _isInitializing = true;

    [ObservableProperty]
    private bool _isApiUnavailable;

    [ObservableProperty]
    private string _apiUnavailableMessage = string.Empty;

    [ObservableProperty]
    private string _startupStatusMessage = string.Empty;

    [ObservableProperty]
    private bool _isMigrationRequired;

    [ObservableProperty]
    private string _migrationRequiredMessage = string.Empty;

    [ObservableProperty]
    private bool _canApplyMigrations;

    [ObservableProperty]
    private bool _isApplyingMigrations;

    [ObservableProperty]
    private bool _isSetupCompleteNoticeVisible;

    [ObservableProperty]
    private string _setupCompleteNotice = string.Empty;

    /// <summary>
    /// Upper bound for the polling in WaitForLocalApiAsync; with its 2-second delay this allows
    /// roughly 45 health checks, plus the time each check takes.
    /// </summary>
    private static readonly TimeSpan LocalApiStartupTimeout = TimeSpan.FromSeconds(90);

    /// <summary>
    /// Raised only by ConfirmExit, after the dialog flag has been cleared.
    /// </summary>
    public event EventHandler? ExitConfirmed;

    [RelayCommand]
    private void ConfirmExit()
    {
        IsExitConfirmOpen = false;
        ExitConfirmed?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void CancelExit()
    {
        IsExitConfirmOpen = false;
    }

    public void RequestExitConfirmation()
    {
        IsExitConfirmOpen = true;
    }

    /// <summary>
    /// Computed, with no backing field, so the LanguageChanged subscription in the constructor
    /// raises its change notification by hand.
    /// </summary>
    public FlowDirection CurrentFlow => LocalizationManager.CurrentCulture == "ar-EG" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

    public MainViewModel(
        INavigationService navigationService,
        ISessionManager sessionManager,
        ISettingsService settingsService,
        AppConfiguration configuration,
        IApiConnectionService apiConnectionService,
        IStandaloneSetupClient standaloneSetupClient,
        ITenantService tenantService,
        IConnectionModeService connectionModeService,
        ICompanyTimeService companyTime)
    {
        _navigationService = navigationService;
        _sessionManager = sessionManager;
        _settingsService = settingsService;
        _configuration = configuration;
        _apiConnectionService = apiConnectionService;
        _standaloneSetupClient = standaloneSetupClient;
        _tenantService = tenantService;
        _connectionModeService = connectionModeService;
        _companyTime = companyTime;

        // These subscriptions make CurrentContent mirror whatever the navigation service last
        // showed, and tie session login and expiry to migration checks and the return to login.
        _navigationService.Navigated += OnNavigated;
        _sessionManager.SessionExpired += OnSessionExpired;
        _sessionManager.SessionStarted += OnSessionStarted;
        LocalizationManager.LanguageChanged += (_, _) => OnPropertyChanged(nameof(CurrentFlow));
    }

    /// <summary>
    /// Generated hook; ApplyMigrationsCommand uses CanApplyMigrations as its CanExecute, so bound
    /// buttons refresh only when this notification is raised.
    /// </summary>
    partial void OnCanApplyMigrationsChanged(bool value)
    {
        ApplyMigrationsCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private async Task RetryConnectionAsync()
    {
        // Both banners are cleared first so stale text does not stay on screen if the next run
        // succeeds; a failing run sets them again.
        IsApiUnavailable = false;
        ApiUnavailableMessage = string.Empty;
        IsMigrationRequired = false;
        MigrationRequiredMessage = string.Empty;
        CanApplyMigrations = false;
        await InitializeAsync();
    }

    [RelayCommand]
    private void UseOnlineServer()
    {
        _connectionModeService.SwitchToCloud();
    }

    [RelayCommand(CanExecute = nameof(CanApplyMigrations))]
    private async Task ApplyMigrationsAsync()
    {
        // Migrations are only applied through the local setup client, and the flag blocks a second
        // run while one is still in progress.
        if (!_configuration.IsStandalone || IsApplyingMigrations)
        {
            return;
        }

        IsApplyingMigrations = true;
        MigrationRequiredMessage = "Applying database updates. This may take a minute…";

        try
        {
            var (ok, message) = await _standaloneSetupClient.ApplyMigrationsAsync();
            if (!ok)
            {
                // A null message falls back to generic text; the banner and CanApplyMigrations
                // stay as they were, so the user can try again.
                MigrationRequiredMessage = message ?? "Failed to apply database updates.";
                return;
            }

            IsMigrationRequired = false;
            CanApplyMigrations = false;
            MigrationRequiredMessage = string.Empty;
            // Runs the whole startup again so that, with the schema now current, the user is
            // routed to the right screen.
            await InitializeAsync();
        }
        finally
        {
            // Runs on success, on failure and on exception; exceptions from the setup client are
            // not caught here and reach the command.
            IsApplyingMigrations = false;
            ApplyMigrationsCommand.NotifyCanExecuteChanged();
        }
    }

    public async Task InitializeAsync()
    {
        IsInitializing = true;
        try
        {
            // Applied first so that the health checks and session calls below use the current
            // connection settings.
            _apiConnectionService.ApplyConfiguration(_configuration);

            if (_configuration.IsStandalone)
            {
                StartupStatusMessage = "Connecting to the local HR service…";
                var health = await WaitForLocalApiAsync();

                if (!health.IsApiReachable)
                {
                    IsApiUnavailable = true;
                    ApiUnavailableMessage =
                        "The local HR service did not respond. Open Services, start 'Garrenia HR Local API', then retry.";
                    return;
                }

                // Compared with false on purpose: a null (unknown) SQL status does not block
                // startup, only an explicit false does.
                if (health.SqlServerAvailable == false)
                {
                    IsApiUnavailable = true;
                    ApiUnavailableMessage =
                        "SQL Server Express (SQLEXPRESS) is not reachable. Install SQL Server Express, ensure the service is running, then retry.";
                    return;
                }

                // A null SetupInitialized counts as not initialized and triggers a second query to
                // the setup client; that client's tenant domain replaces the health value only
                // when it is not blank.
                var setupInitialized = health.SetupInitialized == true;
                var tenantDomain = health.TenantDomain;

                if (!setupInitialized)
                {
                    var setupStatus = await _standaloneSetupClient.GetStatusAsync();
                    setupInitialized = setupStatus?.IsInitialized == true;
                    if (!string.IsNullOrWhiteSpace(setupStatus?.TenantDomain))
                    {
                        tenantDomain = setupStatus!.TenantDomain;
                    }
                }

                if (!setupInitialized)
                {
                    _navigationService.NavigateTo<StandaloneSetupViewModel>();
                    return;
                }

                // Saved and set as the current tenant before the session is restored, so the
                // restored session runs against this tenant.
                if (!string.IsNullOrWhiteSpace(tenantDomain))
                {
                    _configuration.TenantDomain = tenantDomain;
                    _configuration.SaveConfiguration();
                    _tenantService.SetCurrentTenant(tenantDomain);
                }
            }

            var restored = await _sessionManager.InitializeAsync();

            if (restored && _configuration.IsStandalone)
            {
                await UpdateMigrationRequiredStateAsync();
            }

            // A pending migration stops routing here; the banner stays over the current content
            // until the update is applied or a retry clears it.
            if (restored && IsMigrationRequired)
            {
                return;
            }

            if (restored)
            {
                try
                {
                    var setupComplete = await _sessionManager.IsCompanySetupCompleteAsync();
                    if (setupComplete)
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
                return;
            }

            _navigationService.NavigateTo<ShellLoginViewModel>();
        }
        catch
        {
            _navigationService.NavigateTo<ShellLoginViewModel>();
        }
        finally
        {
            // Also runs after the early returns, so the loading state and status text are always
            // cleared.
            IsInitializing = false;
            StartupStatusMessage = string.Empty;
        }
    }

    /// <summary>
    /// Checks once at once, then every 2 seconds while the API is unreachable or SQL is explicitly
    /// down, until the deadline. It returns the last result either way, so the caller decides what
    /// failed. Example: if the API answers at about 10 seconds with SQL up, the loop exits after
    /// about five polls.
    /// </summary>
    private async Task<HealthCheckResult> WaitForLocalApiAsync()
    {
        var deadline = DateTime.UtcNow.Add(LocalApiStartupTimeout);
        var health = await _apiConnectionService.CheckHealthAsync();

        while ((!health.IsApiReachable || health.SqlServerAvailable == false) && DateTime.UtcNow < deadline)
        {
            StartupStatusMessage = health.IsApiReachable
                ? "Waiting for SQL Server Express to start…"
                : "Starting the local HR service. This can take a minute after installation…";
            await Task.Delay(TimeSpan.FromSeconds(2));
            health = await _apiConnectionService.CheckHealthAsync();
        }

        return health;
    }

    private async Task ApplyCompanySettingsAsync()
    {
        try
        {
            var settings = await _settingsService.GetGeneralSettingsAsync();
            if (settings == null)
            {
                return;
            }

            // Settings may store a display name or a culture code, so it is mapped to a culture
            // before being applied.
            LocalizationManager.SetLanguage(MapLanguageToCulture(settings.Language));
            ThemeManager.SetTheme(settings.Theme);
            _companyTime.SetTimeZone(settings.TimeZone);
        }
        catch
        {
            // Keep default UI preferences when company settings are temporarily unavailable.
        }
    }

    /// <summary>
    /// Accepts display names, culture codes and bare language names; null, blank or unknown values
    /// give en-US. Examples: "Arabic" gives ar-EG, "fr-FR" gives fr-FR, and "Italian" gives en-US.
    /// </summary>
    private static string MapLanguageToCulture(string? language)
    {
        if (string.IsNullOrWhiteSpace(language))
        {
            return "en-US";
        }

        return language switch
        {
            "English (United States)" => "en-US",
            "Arabic (Saudi Arabia)" => "ar-SA",
            "Arabic (Egypt)" => "ar-EG",
            "French" => "fr-FR",
            "German" => "de-DE",
            "Spanish" => "es-ES",
            "en-US" => "en-US",
            "ar-EG" => "ar-EG",
            "ar-SA" => "ar-SA",
            "fr-FR" => "fr-FR",
            "de-DE" => "de-DE",
            "es-ES" => "es-ES",
            "English" => "en-US",
            "Arabic" => "ar-EG",
            _ => "en-US"
        };
    }

    private void OnNavigated(object? sender, object content)
    {
        CurrentContent = content;
    }

    /// <summary>
    /// In standalone mode the migration state is checked again at login, because whether the update
    /// can be applied depends on the user who has just signed in.
    /// </summary>
    private async void OnSessionStarted(object? sender, HRSystem.Application.DTOs.UserDto user)
    {
        if (!_configuration.IsStandalone)
        {
            return;
        }

        await UpdateMigrationRequiredStateAsync();
    }

    /// <summary>
    /// A null status counts as up to date. Otherwise no update is needed only when the master
    /// database is current and every tenant has zero pending migrations. Only a system admin gets
    /// CanApplyMigrations, and the message text changes to match.
    /// </summary>
    private async Task UpdateMigrationRequiredStateAsync()
    {
        var status = await _standaloneSetupClient.GetMigrationStatusAsync();
        if (status == null || (status.MasterUpToDate && status.Tenants.All(t => t.PendingMigrations.Count == 0)))
        {
            IsMigrationRequired = false;
            CanApplyMigrations = false;
            MigrationRequiredMessage = string.Empty;
            return;
        }

        var canApply = PermissionHelper.IsSystemAdmin(_sessionManager.CurrentUser);
        CanApplyMigrations = canApply;
        IsMigrationRequired = true;
        MigrationRequiredMessage = canApply
            ? "A database update is required before you can continue. Apply the update below to finish upgrading."
            : "A database update is required before you can continue. Contact your System Administrator to apply the update.";
    }

    private void OnSessionExpired(object? sender, EventArgs e)
    {
        // Marshals onto the UI dispatcher before navigating; if there is no current Application,
        // nothing happens. The check against the login view model avoids navigating to login a
        // second time.
        System.Windows.Application.Current?.Dispatcher.Invoke(() =>
        {
            if (CurrentContent is ShellLoginViewModel)
            {
                return;
            }

            _navigationService.NavigateTo<ShellLoginViewModel>();
        });
    }

    [RelayCommand]
    private async Task LogoutAsync()
    {
        try
        {
            // Exceptions are swallowed so that a failed logout cannot fault the command on the UI
            // thread.
            await _sessionManager.LogoutAsync();
        }
        catch (Exception)
        {
            // Never let a logout failure crash the UI thread.
        }
    }
}
