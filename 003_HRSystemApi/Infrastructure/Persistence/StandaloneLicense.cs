/*
 * Master-catalog record of one issued licence: customer, plan, employee and date limits, the
 * installation it is bound to, an optional link to another licence's Id, the issued key with its
 * schema version and key id, and its revocation state.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Infrastructure.Persistence;

/// <summary>
/// A standalone licence issued from this (cloud) server, kept in the master catalog.
/// </summary>
public class StandaloneLicense : BaseEntity
{
    public string CustomerName { get; set; } = string.Empty;
    public SubscriptionPlan Plan { get; set; }
    public int? MaxEmployees { get; set; }
    public DateTime? ExpireDate { get; set; }
    public Guid InstallationId { get; set; }
    public Guid? SupersedesLicenseId { get; set; }
    public string IssuedBy { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public string LicenseKey { get; set; } = string.Empty;
    public int SchemaVersion { get; set; }
    public string KeyId { get; set; } = string.Empty;
    public bool IsRevoked { get; set; }
    public DateTime? RevokedAt { get; set; }
}
