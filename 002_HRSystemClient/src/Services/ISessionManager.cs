using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using HRSystem.Application.DTOs;
using Microsoft.Extensions.Logging;

namespace HRSystem.Client.Services;

/// <summary>
/// Session manager for handling authentication and tenant context
/// </summary>
public interface ISessionManager
{
    /// <summary>Current authenticated user</summary>
    UserDto? CurrentUser { get; }
    
    /// <summary>Is user authenticated</summary>
    bool IsAuthenticated { get; }
    
    /// <summary>Current tenant domain</summary>
    string? CurrentTenantDomain { get; }
    
    /// <summary>Current plan features and limits</summary>
    PlanFeaturesDto CurrentPlanFeatures { get; }
    
    /// <summary>Is current subscription a trial</summary>
    bool IsTrial { get; }
    
    /// <summary>Trial days remaining</summary>
    int? TrialDaysRemaining { get; }
    
    /// <summary>Subscription expiry date</summary>
    DateTime? SubscriptionExpireDate { get; }
    
    /// <summary>Event raised when session expires</summary>
    event EventHandler? SessionExpired;
    
    /// <summary>Event raised when session starts</summary>
    event EventHandler<UserDto>? SessionStarted;
    
    /// <summary>Initialize session from stored tokens</summary>
    Task<bool> InitializeAsync();
    
    /// <summary>Validate tenant exists and is active</summary>
    Task<TenantValidationResult> ValidateTenantAsync(string domain, bool allowExpired = false);
    
    /// <summary>Authenticate with email and password</summary>
    Task<SessionResult> LoginAsync(string email, string password);
    
    /// <summary>Logout current user</summary>
    Task LogoutAsync();
    
    /// <summary>Refresh access token using refresh token</summary>
    Task<bool> RefreshSessionAsync();

    /// <summary>True when company setup is complete.</summary>
    Task<bool> IsCompanySetupCompleteAsync();
}
