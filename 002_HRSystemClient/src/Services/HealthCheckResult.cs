namespace HRSystem.Client.Services;

/// <summary>
/// What GET api/health told: the nullable parts are unknown when the API could not be reached.
/// </summary>
public record HealthCheckResult(bool IsApiReachable, bool? SqlServerAvailable = null, bool? SetupInitialized = null,
    string? TenantDomain = null);
