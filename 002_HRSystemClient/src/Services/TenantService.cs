/*
 * Holds the client's current tenant domain and keeps it in step with the saved configuration and
 * the API client's tenant header, and checks or looks up tenants against the server. Validation
 * and public lookups first clear the tenant header so the server does not resolve a previous
 * tenant. A validation that passes then sets the header for the checked domain. SetCurrentTenant
 * and ClearCurrentTenant update the field, persist the configuration and change the header
 * together.
 */
namespace HRSystem.Client.Services;

public class TenantService : ITenantService
{
    private readonly IApiClient _apiClient;
    private readonly AppConfiguration _configuration;
    private string? _currentTenant;

    public TenantService(
        IApiClient apiClient,
        AppConfiguration configuration)
    {
        _apiClient = apiClient;
        _configuration = configuration;
        // Starts from the saved domain; the API header is not set here, only by SetCurrentTenant
        // or by a passing validation.
        _currentTenant = _configuration.TenantDomain;
    }

    public async Task<TenantValidationDto> ValidateTenantAsync(string domain)
    {
        // A blank or whitespace domain fails at once, without any request.
        if (string.IsNullOrWhiteSpace(domain))
        {
            return new TenantValidationDto(
                Exists: false,
                IsActive: false,
                IsExpired: false,
                TenantName: null,
                ErrorMessage: "Tenant domain is required"
            );
        }

        try
        {
            // A tenant header left over from a previous tenant would make the
            // server resolve the wrong tenant, so clear it before validating.
            _apiClient.ClearTenantHeader();
            var result = await _apiClient.GetAsync<TenantValidationDto>($"/api/tenants/validate/{domain}");

            // Only cache the tenant if validation succeeded
            if (result != null && result.Exists && result.IsActive && !result.IsExpired)
            {
                _apiClient.SetTenantHeader(domain);
            }

            // A null reply from the API client becomes a failed result, so every path of this
            // method returns a DTO rather than null.
            return result ?? new TenantValidationDto(
                Exists: false,
                IsActive: false,
                IsExpired: false,
                TenantName: null,
                ErrorMessage: "Unable to validate tenant"
            );
        }
        catch (Exception ex)
        {
            // Any exception, such as a connection failure, becomes a failed result that carries
            // the exception's message.
            return new TenantValidationDto(
                Exists: false,
                IsActive: false,
                IsExpired: false,
                TenantName: null,
                ErrorMessage: $"Unable to connect to server: {ex.Message}"
            );
        }
    }

    public async Task<TenantPublicDto?> GetTenantInfoAsync(string domain)
    {
        if (string.IsNullOrWhiteSpace(domain))
        {
            return null;
        }

        try
        {
            _apiClient.ClearTenantHeader();
            return await _apiClient.GetAsync<TenantPublicDto>($"/api/tenants/public/{domain}");
        }
        catch
        {
            return null;
        }
    }

    public void SetCurrentTenant(string tenantDomain)
    {
        _currentTenant = tenantDomain;
        _configuration.TenantDomain = tenantDomain;
        _configuration.SaveConfiguration();

        // Update API client to include tenant header
        _apiClient.SetTenantHeader(tenantDomain);
    }

    public string? GetCurrentTenant()
    {
        // After ClearCurrentTenant the field is null and the configuration holds an empty string,
        // so this returns "" rather than null.
        return _currentTenant ?? _configuration.TenantDomain;
    }

    public void ClearCurrentTenant()
    {
        _currentTenant = null;
        _configuration.TenantDomain = string.Empty;
        _configuration.SaveConfiguration();

        _apiClient.ClearTenantHeader();
    }
}
