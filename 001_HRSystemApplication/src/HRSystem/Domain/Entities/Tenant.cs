/*
 * A tenant with a domain, connection string, plan, optional employee cap and expiry, and an active
 * flag. Small methods flip its active state, change its plan and check its expiry.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class Tenant : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    public string ConnectionString { get; set; } = string.Empty;
    public SubscriptionPlan Plan { get; set; }
    public int? MaxEmployees { get; set; }
    public DateTime? ExpireDate { get; set; }
    public bool IsActive { get; set; } = true;
    public ICollection<TenantUser> TenantUsers { get; set; } = new List<TenantUser>();

    /// <summary>
    /// No ExpireDate means never expired. The check compares against UtcNow and is inclusive, so a
    /// tenant counts as expired at the stored instant itself.
    /// </summary>
    public bool IsSubscriptionExpired() => ExpireDate.HasValue && ExpireDate.Value <= DateTime.UtcNow;

    public void Activate() => IsActive = true;

    public void Suspend() => IsActive = false;

    public void UpdatePlan(SubscriptionPlan plan) => Plan = plan;
}
