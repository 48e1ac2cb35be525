using HRSystem.Application.Attributes;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Persistence;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Whether the API and its database answer, and, for a standalone installation, whether setup
/// is done and for which tenant.
/// </summary>
[Route("api/health")]
[SkipTenantResolution]
public class HealthController : ApiControllerBase
{
    [HttpGet]
    public async Task<IActionResult> Get([FromServices] MasterDbContext master, [FromServices] IStandaloneSetupService setup)
    {
        var databaseAvailable = await master.Database.CanConnectAsync();
        var status = databaseAvailable ? await setup.GetStatusAsync() : null;
        return Ok(new
        {
            status = "Healthy",
            sqlServerAvailable = databaseAvailable,
            setupInitialized = status?.IsInitialized,
            tenantDomain = status?.TenantDomain
        });
    }
}
