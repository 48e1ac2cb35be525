/*
 * Drives first-run setup of a standalone install, where the user either activates with a license
 * key or starts a trial to create the company and admin account through the setup client. On
 * construction it asks the server whether setup is already done. If it is, the view model stores
 * the tenant domain and goes straight to login; otherwise it loads the installation ID to show.
 * Both paths share the same form fields and the same error and busy state, while IsTrialMode and
 * IsBusy decide which commands can run. Each successful path saves the tenant domain, sets it on
 * the tenant service and navigates to the login view model.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;
using System.Threading.Tasks;

namespace HRSystem.Client.ViewModels
{
    public partial class StandaloneSetupViewModel : ObservableObject
    {
        private readonly IStandaloneSetupClient _setupClient;
        private readonly AppConfiguration _configuration;
        private readonly ITenantService _tenantService;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Switches the form between license activation and trial. Every change re-evaluates all
        /// three server commands, so exactly one of CompleteSetup or StartTrial can become enabled.
        /// Turning it on also clears any license summary through OnIsTrialModeChanged.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SetupModeDescription))]
        [NotifyCanExecuteChangedFor(nameof(CompleteSetupCommand))]
        [NotifyCanExecuteChangedFor(nameof(ValidateLicenseCommand))]
        [NotifyCanExecuteChangedFor(nameof(StartTrialCommand))]
        private bool _isTrialMode;

        /// <summary>
        /// The trial text reads the duration from TrialDurationDays, so it currently shows "Start a
        /// 14-day free trial…".
        /// </summary>
        public string SetupModeDescription => IsTrialMode
            ? $"Start a {TrialDurationDays}-day free trial with Enterprise (all modules). No license key required."
            : "Copy this PC's Installation ID, send it to Admin, then paste the license key they generate.";

        public bool HasInstallationId => !string.IsNullOrWhiteSpace(InstallationId);

        [RelayCommand(CanExecute = nameof(CanStartTrial))]
        private async Task StartTrialAsync()
        {
            HasError = false;
            ErrorMessage = string.Empty;
            // The busy state is set before the password check, and that check sits inside the try,
            // so the finally block clears it even on an early return.
            BusyMessage = "Setting up your trial company. This can take a minute…";
            IsBusy = true;

            try
            {
                // The passwords are compared exactly, with no trimming. A mismatch returns before
                // any server call, because CanStartTrial checks only length, not equality.
                if (AdminPassword != ConfirmPassword)
                {
                    ShowError("Passwords do not match.");
                    return;
                }

                // The domain is normalized before sending, so " Acme.COM " becomes "acme.com".
                var dto = new StartStandaloneTrialDto(
                    CompanyName.Trim(),
                    Domain.Trim().ToLowerInvariant(),
                    AdminEmail.Trim(),
                    AdminPassword,
                    null,
                    null);

                var result = await _setupClient.StartTrialAsync(dto);
                if (result == null)
                {
                    ShowError("Trial setup failed. Please try again.");
                    return;
                }

                // The domain returned by the server is stored, not the typed one, so configuration
                // matches what the server created.
                _configuration.TenantDomain = result.Domain;
                _configuration.SaveConfiguration();
                _tenantService.SetCurrentTenant(result.Domain);
                _navigationService.NavigateTo<ShellLoginViewModel>();
            }
            catch (Exception ex)
            {
                // A failure may only mean an earlier attempt already finished on the server. In
                // that case the helper navigates to login instead of showing the error.
                if (await TryFinishAlreadyCompletedSetupAsync(ex))
                {
                    return;
                }

                ShowError(ex.Message);
            }
            finally
            {
                IsBusy = false;
                BusyMessage = string.Empty;
            }
        }

        public int TrialDurationDays => 14;

        /// <summary>
        /// Every edit to the key re-checks the commands. OnLicenseKeyChanged also discards the
        /// previous validation summary and error, so a summary never describes a different key.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CompleteSetupCommand))]
        [NotifyCanExecuteChangedFor(nameof(ValidateLicenseCommand))]
        [NotifyCanExecuteChangedFor(nameof(StartTrialCommand))]
        private string _licenseKey = string.Empty;

        [ObservableProperty]private string _licenseSummary = string.Empty;

        [ObservableProperty]private bool _hasLicenseSummary;
        /// <summary>
        /// An empty value hides the ID and disables the copy command through HasInstallationId.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasInstallationId))]
        [NotifyCanExecuteChangedFor(nameof(CopyInstallationIdCommand))]
        private string _installationId = string.Empty;

        [ObservableProperty]private string _installationIdCopyStatus = string.Empty;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CompleteSetupCommand))]
        private string _companyName = string.Empty;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CompleteSetupCommand))]
        private string _domain = string.Empty;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CompleteSetupCommand))]
        private string _adminEmail = string.Empty;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CompleteSetupCommand))]
        private string _adminPassword = string.Empty;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CompleteSetupCommand))]
        private string _confirmPassword = string.Empty;
        [ObservableProperty]
        private string _errorMessage = string.Empty;

        [ObservableProperty]private bool _hasError;

        /// <summary>
        /// While true, all three server commands are disabled, which blocks double submission. Copy
        /// and ContinueToLogin are not gated by it.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CompleteSetupCommand))]
        [NotifyCanExecuteChangedFor(nameof(ValidateLicenseCommand))]
        [NotifyCanExecuteChangedFor(nameof(StartTrialCommand))]
        private bool _isBusy;

        [ObservableProperty]private string _busyMessage = string.Empty;

        [ObservableProperty]private bool _isSetupComplete;

        [ObservableProperty]private string _setupCompleteMessage = string.Empty;

        [ObservableProperty]private string _setupCompleteTitle = "Setup Complete";

        public StandaloneSetupViewModel(
            IStandaloneSetupClient setupClient,
            AppConfiguration configuration,
            ITenantService tenantService,
            INavigationService navigationService)
        {
            _setupClient = setupClient;
            _configuration = configuration;
            _tenantService = tenantService;
            _navigationService = navigationService;

            // The status check runs without being awaited, so the constructor returns at once.
            // CheckExistingSetupAsync and LoadInstallationIdAsync catch their own failures, so the
            // discarded task does not fault.
            _ = CheckExistingSetupAsync();
        }

        private async Task CheckExistingSetupAsync()
        {
            try
            {
                var status = await _setupClient.GetStatusAsync();
                // Comparing to true also covers a null status, which falls through to loading the
                // installation ID.
                if (status?.IsInitialized == true)
                {
                    PersistTenant(status.TenantDomain);
                    _navigationService.NavigateTo<ShellLoginViewModel>();
                    return;
                }
            }
            catch
            {
                // API may not be running yet; show the setup form.
            }

            // This is reached only when setup is not initialized or the status call threw.
            await LoadInstallationIdAsync();
        }

        private async Task LoadInstallationIdAsync()
        {
            try
            {
                var challenge = await _setupClient.GetActivationChallengeAsync();
                // A missing challenge or Guid.Empty both count as no ID, leaving the string empty
                // and copying disabled.
                InstallationId = challenge?.InstallationId is { } id && id != Guid.Empty
                    ? id.ToString()
                    : string.Empty;
            }
            catch
            {
                InstallationId = string.Empty;
            }
        }

        private bool CanCopyInstallationId() => HasInstallationId;

        [RelayCommand(CanExecute = nameof(CanCopyInstallationId))]
        private void CopyInstallationId()
        {
            try
            {
                // A failure to copy is reported in the status text instead of propagating out of
                // the command.
                Clipboard.SetText(InstallationId);
                InstallationIdCopyStatus = "Copied — send this ID to Admin.";
            }
            catch (Exception ex)
            {
                InstallationIdCopyStatus = "Could not copy: " + ex.Message;
            }
        }

        [RelayCommand(CanExecute = nameof(CanValidateLicense))]
        private async Task ValidateLicenseAsync()
        {
            HasError = false;
            ErrorMessage = string.Empty;
            BusyMessage = "Checking the license key…";
            IsBusy = true;

            try
            {
                var details = await _setupClient.ValidateLicenseAsync(LicenseKey.Trim());
                if (details == null)
                {
                    ShowError("Invalid license key.");
                    HasLicenseSummary = false;
                    return;
                }

                // Fills the company name from the license only when the field is blank, so a name
                // the user typed is never overwritten.
                if (string.IsNullOrWhiteSpace(CompanyName))
                    CompanyName = details.CustomerName;

                // The expiry date is converted to local time before formatting. A license with no
                // MaxEmployees and no ExpireDate yields "<plan> · unlimited employees · no
                // expiry".
                var expiry = details.ExpireDate.HasValue
                               ? $"expires {details.ExpireDate.Value.ToLocalTime():yyyy-MM-dd}"
                               : "no expiry";
                LicenseSummary =
                    $"{details.Plan} · {(details.MaxEmployees.HasValue ? $"{details.MaxEmployees} employees" : "unlimited employees")} · {expiry}";
                HasLicenseSummary = true;
            }
            catch (Exception ex)
            {
                HasLicenseSummary = false;
                ShowError(ex.Message);
            }
            finally
            {
                IsBusy = false;
                BusyMessage = string.Empty;
            }
        }

        [RelayCommand(CanExecute = nameof(CanSubmit))]
        private async Task CompleteSetupAsync()
        {
            HasError = false;
            ErrorMessage = string.Empty;
            BusyMessage = "Creating your company database and admin account. This can take a minute…";
            IsBusy = true;

            try
            {
                if (AdminPassword != ConfirmPassword)
                {
                    ShowError("Passwords do not match.");
                    return;
                }

                // Same normalization as the trial path, plus the trimmed license key.
                var dto = new InitializeStandaloneSetupDto(
                    CompanyName.Trim(),
                    Domain.Trim().ToLowerInvariant(),
                    AdminEmail.Trim(),
                    AdminPassword,
                    LicenseKey.Trim(),
                    null,
                    null);

                var result = await _setupClient.InitializeAsync(dto);
                if (result == null)
                {
                    ShowError("Setup failed. Please try again.");
                    return;
                }

                _configuration.TenantDomain = result.Domain;
                _configuration.SaveConfiguration();
                _tenantService.SetCurrentTenant(result.Domain);
                _navigationService.NavigateTo<ShellLoginViewModel>();
            }
            catch (Exception ex)
            {
                if (await TryFinishAlreadyCompletedSetupAsync(ex))
                {
                    return;
                }

                ShowError(ex.Message);
            }
            finally
            {
                IsBusy = false;
                BusyMessage = string.Empty;
            }
        }

        /// <summary>
        /// Returns true only after navigating away. It first checks the exception message, then
        /// asks the server directly, and returns false so the caller shows the original error.
        /// </summary>
        private async Task<bool> TryFinishAlreadyCompletedSetupAsync(Exception ex)
        {
            // This is a case-insensitive substring match on the message text. When it matches,
            // navigation happens even if the follow-up status lookup fails.
            if (ex.Message.Contains("already been completed", StringComparison.OrdinalIgnoreCase))
            {
                await GoToExistingLoginAsync();
                return true;
            }

            try
            {
                // This catches cases where the server finished setup but the client still saw an
                // error, such as a timeout.
                var status = await _setupClient.GetStatusAsync();
                if (status?.IsInitialized == true)
                {
                    PersistTenant(status.TenantDomain);
                    _navigationService.NavigateTo<ShellLoginViewModel>();
                    return true;
                }
            }
            catch
            {
                // Fall through and show the original error.
            }

            return false;
        }

        [RelayCommand]
        private void ContinueToLogin() => _navigationService.NavigateTo<ShellLoginViewModel>();

        /// <summary>
        /// The key must be longer than 20 characters after trimming, so a 20-character key leaves
        /// validation disabled.
        /// </summary>
        private bool CanValidateLicense() =>
            !IsBusy && !IsTrialMode && LicenseKey.Trim().Length > 20;

        /// <summary>
        /// Both passwords need at least 8 characters here, but whether they match is checked only
        /// when the command runs.
        /// </summary>
        private bool CanSubmit() =>
            !IsBusy
            && !IsTrialMode
            && LicenseKey.Trim().Length > 20
            && !string.IsNullOrWhiteSpace(CompanyName)
            && !string.IsNullOrWhiteSpace(Domain)
            && !string.IsNullOrWhiteSpace(AdminEmail)
            && AdminPassword.Length >= 8
            && ConfirmPassword.Length >= 8;

        /// <summary>
        /// Uses the same field rules as CanSubmit but requires trial mode and no license key.
        /// </summary>
        private bool CanStartTrial() =>
            !IsBusy
            && IsTrialMode
            && !string.IsNullOrWhiteSpace(CompanyName)
            && !string.IsNullOrWhiteSpace(Domain)
            && !string.IsNullOrWhiteSpace(AdminEmail)
            && AdminPassword.Length >= 8
            && ConfirmPassword.Length >= 8;
        /// <summary>
        /// Navigates to login whether or not the status lookup succeeds. A null or failed lookup
        /// falls back to the typed domain inside PersistTenant.
        /// </summary>
        private async Task GoToExistingLoginAsync()
        {
            try
            {
                var status = await _setupClient.GetStatusAsync();
                PersistTenant(status?.TenantDomain);
            }
            catch
            {
                PersistTenant(null);
            }

            _navigationService.NavigateTo<ShellLoginViewModel>();
        }

        /// <summary>
        /// Uses the server domain when it is present, otherwise the typed Domain normalized the
        /// same way as in the DTOs. If both are blank nothing is saved, though callers still
        /// navigate.
        /// </summary>
        private void PersistTenant(string? domain)
        {
            if (string.IsNullOrWhiteSpace(domain))
            {
                domain = Domain.Trim().ToLowerInvariant();
            }

            if (string.IsNullOrWhiteSpace(domain))
            {
                return;
            }

            _configuration.TenantDomain = domain;
            _configuration.SaveConfiguration();
            _tenantService.SetCurrentTenant(domain);
        }

        /// <summary>
        /// The message is set before HasError, so a view bound to HasError already has the text
        /// when it becomes visible.
        /// </summary>
        private void ShowError(string message)
        {
            ErrorMessage = message;
            HasError = true;
        }

        /// <summary>
        /// Only entering trial mode clears the summary. Leaving it keeps whatever is there, which
        /// is empty after the clear.
        /// </summary>
        partial void OnIsTrialModeChanged(bool value)
        {
            if (value)
            {
                HasLicenseSummary = false;
                LicenseSummary = string.Empty;
            }
        }

        /// <summary>
        /// Clears the summary and error on any key edit, including the edits made while typing.
        /// </summary>
        partial void OnLicenseKeyChanged(string value)
        {
            HasLicenseSummary = false;
            LicenseSummary = string.Empty;
            HasError = false;
            ErrorMessage = string.Empty;
        }
    }
}
