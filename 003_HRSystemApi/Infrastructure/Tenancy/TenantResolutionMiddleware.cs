using System.Security.Claims;
using HRSystem.Application.Attributes;
using HRSystem.Application.Common;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace HRSystem.Infrastructure.Tenancy;

/// <summary>
/// Resolves the tenant of each request from the X-Tenant-Domain header, except where
/// [SkipTenantResolution] stands. An unknown, suspended or expired tenant is refused with 403 and
/// an errorCode the client turns into a TenantException; a token issued for another tenant is
/// refused with 401. Deployment:SkipSubscriptionChecks lets an expired tenant through in Cloud
/// mode only; in Standalone mode an expired tenant may still sign in and apply a new licence.
/// </summary>
public class TenantResolutionMiddleware
{
    public const string TenantHeader = "X-Tenant-Domain";
    public const string TenantIdClaim = "tenant_id";

    private readonly RequestDelegate _next;

    public TenantResolutionMiddleware(RequestDelegate next) => _next = next;

    public async Task InvokeAsync(HttpContext http, MasterDbContext master, TenantProvider provider,
        IOptions<DeploymentOptions> deployment)
    {
        var endpoint = http.GetEndpoint();
        if (endpoint is null || endpoint.Metadata.GetMetadata<SkipTenantResolutionAttribute>() is not null)
        {
            await _next(http);
            return;
        }

        var domain = http.Request.Headers[TenantHeader].ToString().Trim().ToLowerInvariant();
        if (string.IsNullOrEmpty(domain))
        {
            await Refuse(http, StatusCodes.Status400BadRequest, $"The {TenantHeader} header is required.", "TenantRequired");
            return;
        }

        var tenant = await master.Tenants.AsNoTracking().FirstOrDefaultAsync(t => t.Domain == domain);
        if (tenant is null)
        {
            await Refuse(http, StatusCodes.Status403Forbidden, $"Tenant with domain '{domain}' not found", "TenantNotFound");
            return;
        }
        if (!tenant.IsActive)
        {
            await Refuse(http, StatusCodes.Status403Forbidden, "Tenant is suspended. Please contact support.", "TenantInactive");
            return;
        }
        if (tenant.IsSubscriptionExpired() && !ExpiredTenantMayPass(http, deployment.Value))
        {
            await Refuse(http, StatusCodes.Status403Forbidden,
                "Tenant subscription has expired. Please renew your subscription.", "SubscriptionExpired");
            return;
        }

        var tokenTenant = http.User.FindFirstValue(TenantIdClaim);
        if (tokenTenant is not null && tokenTenant != tenant.Id.ToString())
        {
            await Refuse(http, StatusCodes.Status401Unauthorized, "The token was not issued for this tenant.", "Unauthorized");
            return;
        }

        provider.Use(tenant);
        await _next(http);
    }

    private static bool ExpiredTenantMayPass(HttpContext http, DeploymentOptions deployment) =>
        deployment.IsStandalone
            ? http.Request.Path.StartsWithSegments("/api/auth") || http.Request.Path.StartsWithSegments("/api/standalone")
            : deployment.AllowsSkippingSubscriptionChecks;

    private static Task Refuse(HttpContext http, int status, string message, string errorCode)
    {
        http.Response.StatusCode = status;
        return http.Response.WriteAsJsonAsync(new { message, errors = new[] { message }, errorCode });
    }
}
