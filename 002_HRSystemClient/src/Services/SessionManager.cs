/*
 * Holds the signed-in user's session on the client and keeps it in step with the token store, the
 * tenant selection and the API client's headers. Either ValidateTenantAsync stores a tenant and
 * LoginAsync follows, or InitializeAsync resumes from stored tokens at start-up. Both paths end in
 * ApplySession, which fills the user and subscription properties and raises SessionExpired's
 * counterpart, SessionStarted. Logout, a failed refresh, a failed resume and the Unauthorized
 * handler all go through ClearSessionState. Logout, a failed refresh and the handler, when a user
 * was signed in, also raise SessionExpired.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public class SessionManager : ISessionManager
{
    private readonly IAuthService _authService;
    private readonly ITokenStorage _tokenStorage;
    private readonly ITenantService _tenantService;
    private readonly IApiClient _apiClient;

    public SessionManager(
        IAuthService authService,
        ITokenStorage tokenStorage,
        ITenantService tenantService,
        IApiClient apiClient)
    {
        _authService = authService;
        _tokenStorage = tokenStorage;
        _tenantService = tenantService;
        _apiClient = apiClient;
        // With this subscription, any Unauthorized event raised by the API client can end the
        // current session.
        _apiClient.Unauthorized += OnApiUnauthorized;
    }

    private void OnApiUnauthorized(object? sender, EventArgs e)
    {
        // The guard raises SessionExpired at most once per session. The first event clears
        // CurrentUser, so later Unauthorized events return here.
        if (!IsAuthenticated)
        {
            return;
        }

        ClearSessionState();
        SessionExpired?.Invoke(this, EventArgs.Empty);
    }

    public UserDto? CurrentUser { get; private set; }
    public PlanFeaturesDto? CurrentPlanFeatures { get; private set; }
    public bool IsTrial { get; private set; }
    public int? TrialDaysRemaining { get; private set; }
    public DateTime? SubscriptionExpireDate { get; private set; }
    /// <summary>
    /// Authentication is judged solely by CurrentUser, so tokens in storage don't count until a
    /// session has been applied.
    /// </summary>
    public bool IsAuthenticated => CurrentUser != null;
    public string? CurrentTenantDomain => _tenantService.GetCurrentTenant();

    public event EventHandler? SessionExpired;
    public event EventHandler<UserDto>? SessionStarted;

    /// <summary>
    /// Returns false without touching state when there is no valid stored token or no tenant.
    /// Otherwise the tenant header and token are set before the first request so the session call
    /// carries them.
    /// </summary>
    public async Task<bool> InitializeAsync()
    {
        if (!_tokenStorage.HasValidToken())
        {
            return false;
        }

        var tenant = _tenantService.GetCurrentTenant();
        if (string.IsNullOrEmpty(tenant))
        {
            return false;
        }

        _apiClient.SetTenantHeader(tenant);
        var accessToken = _tokenStorage.GetAccessToken();
        if (!string.IsNullOrEmpty(accessToken))
        {
            _apiClient.SetAuthToken(accessToken);
        }

        // One attempt uses the stored token, followed by at most one refresh and one retry. A
        // thrown error and a null session or user are handled the same way.
        try
        {
            var session = await _authService.GetCurrentSessionAsync();
            if (session?.User != null)
            {
                ApplySession(session);
                return true;
            }
        }
        catch
        {
            // Session may be invalid or expired; try refresh next.
        }

        // A failed refresh already clears state and raises SessionExpired inside
        // RefreshSessionAsync, so subscribers can hear of expiry during start-up.
        if (await RefreshSessionAsync())
        {
            try
            {
                var session = await _authService.GetCurrentSessionAsync();
                if (session?.User != null)
                {
                    ApplySession(session);
                    return true;
                }
            }
            catch
            {
                // Fall through to invalid session cleanup.
            }
        }

        // Reached when no attempt produced a user. It clears state but doesn't raise
        // SessionExpired itself.
        ClearSessionState();
        return false;
    }

    /// <summary>
    /// Checks run in the order exists, active, expired, so a suspended tenant reports suspension
    /// even when it has also expired. Only a passing tenant is stored. An active expired tenant
    /// gives (true, name, null, true) when allowExpired is true, and (false, name, renewal message,
    /// true) when it is false.
    /// </summary>
    public async Task<TenantValidationResult> ValidateTenantAsync(string domain, bool allowExpired = false)
    {
        if (string.IsNullOrWhiteSpace(domain))
        {
            return new TenantValidationResult(false, null, "Tenant domain is required");
        }

        try
        {
            var result = await _tenantService.ValidateTenantAsync(domain);

            if (!result.Exists)
            {
                return new TenantValidationResult(false, null, result.ErrorMessage ?? "Tenant not found");
            }

            if (!result.IsActive)
            {
                return new TenantValidationResult(false, result.TenantName, "Tenant is suspended. Please contact support.");
            }

            if (result.IsExpired && !allowExpired)
            {
                return new TenantValidationResult(false, result.TenantName, "Subscription has expired. Please renew.", true);
            }

            _tenantService.SetCurrentTenant(domain);
            return new TenantValidationResult(true, result.TenantName, null, result.IsExpired);
        }
        catch (Exception ex)
        {
            // Any exception, not only a network fault, is reported with the Connection error
            // prefix, and the stored tenant stays unchanged.
            return new TenantValidationResult(false, null, $"Connection error: {ex.Message}");
        }
    }

    public async Task<SessionResult> LoginAsync(string email, string password)
    {
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            return new SessionResult(false, "Email and password are required");
        }

        // The tenant is read back through CurrentTenantDomain, so ValidateTenantAsync must have
        // succeeded before login.
        if (string.IsNullOrEmpty(CurrentTenantDomain))
        {
            return new SessionResult(false, "Tenant must be selected before login");
        }

        try
        {
            var authResponse = await _authService.LoginAsync(email, password);

            if (authResponse == null)
            {
                return new SessionResult(false, "Invalid email or password");
            }

            // The response's user and tenant are wrapped as a session, so login and start-up share
            // ApplySession and both raise SessionStarted.
            ApplySession(new CurrentSessionDto(authResponse.User, authResponse.Tenant));

            return new SessionResult(true);
        }
        catch (TenantException ex)
        {
            // Known tenant errors get the same wording ValidateTenantAsync uses, and any other
            // error type keeps the exception's own message.
            var message = ex.ErrorType switch
            {
                TenantErrorType.TenantNotFound => "Tenant not found. Please check the domain.",
                TenantErrorType.TenantInactive => "Tenant is suspended. Please contact support.",
                TenantErrorType.SubscriptionExpired => "Subscription has expired. Please renew.",
                _ => ex.Message
            };
            return new SessionResult(false, message);
        }
        catch (ApiException ex)
        {
            return new SessionResult(false, SanitizeLoginError(ex.Message));
        }
        catch (Exception ex)
        {
            // The prefix makes the message non-blank, so the generic credentials fallback in
            // SanitizeLoginError can't apply here, though the keyword mapping still can.
            return new SessionResult(false, SanitizeLoginError($"An error occurred: {ex.Message}"));
        }
    }

    public async Task LogoutAsync()
    {
        // A failed server logout is ignored. The finally block clears local state and raises
        // SessionExpired whether or not the server call succeeded.
        try
        {
            await _authService.LogoutAsync();
        }
        catch
        {
        }
        finally
        {
            ClearSessionState();
            SessionExpired?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Success leaves the current properties as they are. A false result or any exception clears
    /// the session and raises SessionExpired before returning false.
    /// </summary>
    public async Task<bool> RefreshSessionAsync()
    {
        try
        {
            var success = await _authService.RefreshTokenAsync();
            if (!success)
            {
                ClearSessionState();
                SessionExpired?.Invoke(this, EventArgs.Empty);
            }

            return success;
        }
        catch
        {
            ClearSessionState();
            SessionExpired?.Invoke(this, EventArgs.Empty);
            return false;
        }
    }

    /// <summary>
    /// Uses the dedicated setup endpoint when available; falls back to loading the company
    /// profile for older API deployments that predate /setup/status.
    /// </summary>
    public async Task<bool> IsCompanySetupCompleteAsync()
    {
        try
        {
            var status = await _apiClient.GetAsync<CompanySetupStatusDto>("/api/company/setup/status");
            // A null status also drops through to the profile request; only a non-null status
            // answers directly.
            if (status is not null)
            {
                return status.IsSetupCompleted;
            }
        }
        catch
        {
            // fall through to profile fallback
        }

        try
        {
            var profile = await _apiClient.GetAsync<CompanyProfileDto>("/api/company");
            // A null profile, or any error below, gives false, so an unreachable API reads as
            // setup not complete.
            return profile?.IsSetupCompleted ?? false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Raises no event, so each caller decides whether SessionExpired follows. Clearing CurrentUser
    /// is what makes IsAuthenticated false.
    /// </summary>
    private void ClearSessionState()
    {
        CurrentUser = null;
        CurrentPlanFeatures = null;
        IsTrial = false;
        TrialDaysRemaining = null;
        SubscriptionExpireDate = null;

        _tokenStorage.ClearTokens();
        _apiClient.ClearAuthToken();
    }

    /// <summary>
    /// A null tenant leaves the plan data and dates null and IsTrial false. SessionStarted is
    /// raised last so its handlers see fully populated properties.
    /// </summary>
    private void ApplySession(CurrentSessionDto session)
    {
        CurrentUser = session.User;
        CurrentPlanFeatures = session.Tenant?.PlanFeatures;
        IsTrial = session.Tenant?.IsTrial ?? false;
        TrialDaysRemaining = session.Tenant?.TrialDaysRemaining;
        SubscriptionExpireDate = session.Tenant?.SubscriptionExpireDate;
        SessionStarted?.Invoke(this, session.User);
    }

    /// <summary>
    /// Maps server/storage decryption failures to an actionable login message.
    /// </summary>
    private static string SanitizeLoginError(string? message)
    {
        // A blank message becomes the generic credentials text.
        if (string.IsNullOrWhiteSpace(message))
        {
            return "Invalid email or password";
        }

        // The four phrases are matched as case-insensitive substrings, and any other message is
        // returned unchanged.
        if (message.Contains("Padding is invalid", StringComparison.OrdinalIgnoreCase)
            || message.Contains("encryption key", StringComparison.OrdinalIgnoreCase)
            || message.Contains("Could not open the company database", StringComparison.OrdinalIgnoreCase)
            || message.Contains("Could not decrypt", StringComparison.OrdinalIgnoreCase))
        {
            return "Could not open this company. The server encryption key does not match. "
                + "Publish the latest API or restore Encryption:Key on the server.";
        }

        return message;
    }
}

/// <summary>
/// Deserialization shape for the setup status endpoint read by IsCompanySetupCompleteAsync.
/// </summary>
internal record CompanySetupStatusDto(bool IsSetupCompleted);
