namespace HRSystem.Infrastructure.Tenancy;

/// <summary>
/// The tenant of the current request, set by the tenant-resolution middleware or by code that
/// works on one tenant explicitly.
/// </summary>
public class TenantContext
{
    public Guid? TenantId { get; set; }
    public string? ConnectionString { get; set; }
}
