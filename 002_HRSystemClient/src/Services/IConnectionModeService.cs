namespace HRSystem.Client.Services;

/// <summary>
/// Manages switching between Cloud mode and Standalone mode.
/// </summary>
public interface IConnectionModeService
{
    /// <summary>
    /// False means Cloud mode, since only these two modes exist.
    /// </summary>
    bool IsStandalone { get; }
    void SwitchToStandalone();
    void SwitchToCloud();
    void RestartApplication();
}
