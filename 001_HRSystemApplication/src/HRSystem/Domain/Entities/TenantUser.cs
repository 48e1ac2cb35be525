using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

/// <summary>
/// A user of the master catalog; super admins have no tenant.
/// </summary>
public class TenantUser : BaseEntity
{
    public Guid? TenantId { get; set; }
    public Tenant? Tenant { get; set; }
    public string Email { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string PasswordHash { get; set; } = string.Empty;
    public bool IsSuperAdmin { get; set; }
    public bool IsActive { get; set; } = true;
}
