/*
 * Immutable record of a standalone license's entitlements: plan, employee cap, expiry,
 * installation, signing key, features, token fingerprint and version.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Common;

public record StandaloneEntitlementSnapshot(
    Guid LicenseId,
    SubscriptionPlan Plan,
    int? MaxEmployees,
    DateTime? ExpireDate,
    Guid InstallationId,
    int SchemaVersion,
    string KeyId,
    DateTime IssuedAtUtc,
    IReadOnlyList<string> Features,
    string TokenFingerprint,
    long Version);
