using HRSystem.Application.Common;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Supplies the standalone entitlement and lets the held state be dropped.
/// </summary>
public interface IStandaloneEntitlementProvider
{
    /// <returns>Snapshot may be a dedicated inactive snapshot when verification fails;
    /// <see langword="null" /> only when the store is empty or verification is unusable.</returns>
    Task<StandaloneEntitlementSnapshot?> GetCurrentEntitlementAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Failure comes back inside Result, whereas GetCurrentEntitlementAsync can return null.
    /// </summary>
    Task<Result<StandaloneEntitlementSnapshot>> RefreshFromStoredTokenAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous, with no result and no cancellation token.
    /// </summary>
    void Invalidate();
}
