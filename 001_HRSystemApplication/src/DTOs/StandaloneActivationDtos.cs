using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

/// <summary>
/// Outcome of signature verification on an incoming standalone license.
/// Holds the verified, decoded payload.
/// </summary>
public record VerifiedStandaloneLicenseDto(
    Guid LicenseId,
    string CustomerName,
    SubscriptionPlan Plan,
    int? MaxEmployees,
    DateTime? ExpireDate,
    Guid InstallationId,
    int SchemaVersion,
    string KeyId,
    DateTime IssuedAtUtc,
    DateTime NotBeforeUtc,
    IReadOnlyList<string> Features,
    Guid? SupersedesLicenseId,
    string RawToken);

/// <summary>
/// Wire shape of the activation challenge.
/// </summary>
public record StandaloneActivationChallengeDto(Guid InstallationId, string SchemaVersion);

/// <summary>
/// Inbound signed revocation bundle. This DTO is the wire shape.
/// </summary>
public record StandaloneRevocationBundleDto(string SignedBundle);

/// <summary>
/// Verified contents of a revocation bundle.
/// </summary>
public record VerifiedRevocationBundleDto(
    IReadOnlyList<Guid> RevokedLicenseIds,
    DateTime IssuedAtUtc,
    DateTime? ExpiresAtUtc);

/// <summary>
/// Standalone-mode setup status response.
/// </summary>
public record StandaloneSetupStatusDto(
    bool IsInitialized,
    bool HasPendingMigrations,
    string? TenantDomain,
    string? TenantName,
    string DeploymentMode,
    string ApiVersion);
