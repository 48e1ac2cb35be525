/*
 * Shared constants for license tokens: the payload schema version and signing key id, limits on
 * token size and clock tolerance, the claim names, and a set of secret values to reject as weak.
 */
namespace HRSystem.Application.Common;

public static class LicenseSecurityConstants
{
    /// <summary>Bumped when payload semantics change (v2 = kid + signed licenseId + schemaVersion).</summary>
    public const int CurrentSchemaVersion = 2;

    /// <summary>
    /// Same value as the default LicenseSigningOptions.KeyId.
    /// </summary>
    public const string CurrentKeyId = "garrenia-standalone-v2";
    public const int MaxTokenLengthBytes = 8 * 1024;
    public const int MaxClockSkewMinutes = 2;
    public const int ClockRollbackToleranceMinutes = 5;

    public const string SchemaVersionClaim = "schemaVersion";
    public const string LicenseIdClaim = "licenseId";
    public const string CustomerClaim = "customer";
    public const string PlanClaim = "plan";
    public const string MaxEmployeesClaim = "maxEmployees";
    public const string InstallationIdClaim = "installationId";
    public const string FeaturesClaim = "features";
    public const string SupersedesLicenseIdClaim = "supersedesLicenseId";
    public const string KeyIdClaim = "kid";

    /// <summary>
    /// Uses ordinal, case-sensitive comparison, so only exact matches count as members.
    /// </summary>
    public static readonly HashSet<string> WeakSecrets = new(StringComparer.Ordinal)
    {
        "secretkey",
        "StandaloneBootstrapSecret_ChangeAfterSetup_Min32Chars!",
        "StandaloneBootstrapEncryptionKey_ChangeAfterSetup!",
        "changeme",
        "password",
        "test",
        "development"
    };
}
