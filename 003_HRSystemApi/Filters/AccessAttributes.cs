/*
 * Two authorization filters, used as attributes on controllers or actions, turn a request into a
 * 403 ErrorResponse before the action runs. The module check gets the tenant provider and
 * plan-feature service from request services and asks asynchronously whether the current tenant's
 * plan allows the module. The permission check reads only the caller's roles and claims. Each
 * filter steps aside when it has nothing to judge: with no tenant context, or with no
 * authenticated user, the request passes that filter unrefused.
 */
using System.Security.Claims;
using HRSystem.Api.Controllers;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace HRSystem.Api.Filters;

/// <summary>
/// Refuses (403) a module the tenant's plan does not include.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class RequireModuleAttribute : Attribute, IAsyncAuthorizationFilter
{
    /// <summary>
    /// Module is both the name passed to IsModuleAllowedAsync and the name shown in the refusal
    /// message.
    /// </summary>
    public RequireModuleAttribute(string module) => Module = module;

    public string Module { get; }

    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        var services = context.HttpContext.RequestServices;
        var tenantProvider = services.GetRequiredService<ITenantProvider>();
        // Requests without a tenant context are not checked against any plan.
        if (!tenantProvider.HasTenantContext())
            return;
        // Setting context.Result in an authorization filter short-circuits the pipeline, so the
        // action never runs.
        if (!await services.GetRequiredService<IPlanFeatureService>().IsModuleAllowedAsync(tenantProvider.GetCurrentTenantId(), Module))
        {
            var message = $"Your subscription plan does not include the {Module} module.";
            context.Result = new ObjectResult(new ErrorResponse(message, new List<string> { message }, "ModuleNotAllowed"))
                { StatusCode = StatusCodes.Status403Forbidden };
        }
    }
}

/// <summary>
/// Refuses (403) a caller whose token lacks the "Module.Action" permission; the System
/// Administrator role passes, as in the client.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class RequirePermissionAttribute : Attribute, IAuthorizationFilter
{
    /// <summary>
    /// For example ("Employees", "View") becomes "Employees.View", which must equal a permission
    /// claim's value.
    /// </summary>
    public RequirePermissionAttribute(string module, string action) => Permission = $"{module}.{action}";

    public string Permission { get; }

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        var user = context.HttpContext.User;
        // Unauthenticated callers are not refused here.
        if (user.Identity?.IsAuthenticated != true)
            return;
        // The administrator role is checked first, so an administrator needs no permission claims
        // at all.
        if (user.IsInRole(TenantProvisioningService.AdministratorRole)
            || user.HasClaim(JwtTokenGenerator.PermissionClaim, Permission))
            return;
        var message = $"You do not have the {Permission} permission.";
        context.Result = new ObjectResult(new ErrorResponse(message, new List<string> { message }, "Forbidden"))
            { StatusCode = StatusCodes.Status403Forbidden };
    }
}
