using System.Diagnostics;
using System.Windows;

namespace HRSystem.Client.Services;

/// <summary>
/// Owns the Cloud ↔ Standalone switch. A mode change is restart-based:
/// the switch persists the chosen mode, drops session tokens, relaunches
/// the process and shuts the current one down.
/// </summary>
public sealed class ConnectionModeService : IConnectionModeService
{
    private readonly AppConfiguration _configuration;
    private readonly ITokenStorage _tokenStorage;
    private readonly ITenantService _tenantService;

    public ConnectionModeService(
        AppConfiguration configuration,
        ITokenStorage tokenStorage,
        ITenantService tenantService)
    {
        _configuration = configuration;
        _tokenStorage = tokenStorage;
        _tenantService = tenantService;
    }

    public bool IsStandalone => _configuration.IsStandalone;

    public void SwitchToStandalone()
    {
        // Already in Standalone, so there is no restart and no token loss.
        if (_configuration.IsStandalone) return;
        ApplyMode("Standalone");
    }

    public void SwitchToCloud()
    {
        if (_configuration.IsCloud) return;
        ApplyMode("Cloud");
    }

    public void RestartApplication()
    {
        var executable = Environment.ProcessPath
                         ?? Process.GetCurrentProcess().MainModule?.FileName;

        // Without a path the app only shuts down. The new mode is already saved, so the next
        // manual start uses it.
        if (string.IsNullOrWhiteSpace(executable))
        {
            System.Windows.Application.Current?.Shutdown(0);
            return;
        }

        // The new instance starts before this one shuts down, so both run briefly.
        Process.Start(new ProcessStartInfo(executable) { UseShellExecute = true });
        System.Windows.Application.Current?.Shutdown(0);
    }

    private void ApplyMode(string mode)
    {
        // Tokens minted against the other backend don't verify there and
        // would only reappear as a spurious session expiry after the switch.
        _tokenStorage.ClearTokens();
        _tenantService.ClearCurrentTenant();
        // Saved before the restart so that the relaunched process reads the new mode.
        _configuration.SetDeploymentMode(mode);
        RestartApplication();
    }
}
