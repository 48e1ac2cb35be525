using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace HRSystem.Client.Services;

/// <summary>
/// Asks the server's health route whether the API and its database answer and whether a
/// standalone installation has been set up.
/// </summary>
public class ApiConnectionService : IApiConnectionService
{
    private readonly HttpClient _httpClient;

    public ApiConnectionService(HttpClient httpClient) => _httpClient = httpClient;

    public async Task<HealthCheckResult> CheckHealthAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var health = await _httpClient.GetFromJsonAsync<HealthCheckResult>("api/health", cancellationToken);
            return (health ?? new HealthCheckResult(true)) with { IsApiReachable = true };
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            return new HealthCheckResult(false);
        }
    }

    public void ApplyConfiguration(AppConfiguration configuration)
    {
        var baseAddress = new Uri(configuration.ApiBaseUrl.TrimEnd('/') + "/", UriKind.Absolute);
        if (_httpClient.BaseAddress != baseAddress)
            _httpClient.BaseAddress = baseAddress;
    }
}
