/*
 * Runs a cancellable API health check and applies an AppConfiguration to the connection.
 */
namespace HRSystem.Client.Services;

public interface IApiConnectionService
{
    Task<HealthCheckResult> CheckHealthAsync(CancellationToken cancellationToken = default);
    void ApplyConfiguration(AppConfiguration configuration);
}
