namespace HRSystem.Application.Interfaces;

/// <summary>
/// The cap is supplied by the caller on each call and may be null.
/// </summary>
public interface IEmployeeQuotaGuard
{
    /// <summary>
    /// Atomically reserves <paramref name="additionalEmployees"/> against <paramref name="maxEmployees"/>.
    /// Returns true when the requested number of employees fits within the cap.
    /// </summary>
    Task<bool> TryReserveAsync(int additionalEmployees, int? maxEmployees, CancellationToken cancellationToken = default);
}
