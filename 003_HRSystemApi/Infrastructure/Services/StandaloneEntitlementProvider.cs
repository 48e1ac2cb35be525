/*
 * Keeps the verified licence snapshot in static fields, so all instances share it. Reads return
 * that snapshot until Invalidate clears it; the next read then loads the stored key and verifies
 * it again.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// The entitlement of the licence key stored for this installation, verified again each time it
/// is read after <see cref="Invalidate"/>.
/// </summary>
public class StandaloneEntitlementProvider : IStandaloneEntitlementProvider
{
    private static StandaloneEntitlementSnapshot? _cached;
    /// <summary>
    /// Incremented once per successful refresh, so each snapshot has a higher version than the one
    /// before; Interlocked keeps concurrent refreshes from getting the same number.
    /// </summary>
    private static long _version;

    private readonly StandaloneStateStore _store;
    private readonly IStandaloneLicenseService _licenses;

    public StandaloneEntitlementProvider(StandaloneStateStore store, IStandaloneLicenseService licenses)
    {
        _store = store;
        _licenses = licenses;
    }

    public async Task<StandaloneEntitlementSnapshot?> GetCurrentEntitlementAsync(CancellationToken cancellationToken = default)
    {
        if (_cached is not null)
            return _cached;
        // Failures are not cached, so while no snapshot exists every read loads and verifies the
        // stored key again.
        var refreshed = await RefreshFromStoredTokenAsync(cancellationToken);
        return refreshed.Data;
    }

    public Task<Result<StandaloneEntitlementSnapshot>> RefreshFromStoredTokenAsync(CancellationToken cancellationToken = default)
    {
        var state = _store.Load();
        if (string.IsNullOrWhiteSpace(state.LicenseKey))
            return Task.FromResult(Result<StandaloneEntitlementSnapshot>.Failure("No licence key is stored"));

        // A failed check returns early and leaves any earlier snapshot in place; only a successful
        // one replaces it.
        var verified = _licenses.Verify(state.LicenseKey, state.InstallationId, state.RevokedLicenseIds, state.SupersededFingerprints);
        if (!verified.IsSuccess)
            return Task.FromResult(Result<StandaloneEntitlementSnapshot>.Failure(verified.Error!));

        var l = verified.Data!;
        // The fingerprint is taken from the exact token that was verified, the same form Verify
        // matches against superseded fingerprints.
        _cached = new StandaloneEntitlementSnapshot(l.LicenseId, l.Plan, l.MaxEmployees, l.ExpireDate, l.InstallationId,
            l.SchemaVersion, l.KeyId, l.IssuedAtUtc, l.Features, StandaloneLicenseService.Fingerprint(l.RawToken),
            Interlocked.Increment(ref _version));
        return Task.FromResult(Result<StandaloneEntitlementSnapshot>.Success(_cached));
    }

    public void Invalidate() => _cached = null;
}
