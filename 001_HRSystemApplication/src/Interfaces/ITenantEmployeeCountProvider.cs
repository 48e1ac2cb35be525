/*
 * Returns the number of active employees for a given tenant id.
 */
namespace HRSystem.Application.Interfaces;

public interface ITenantEmployeeCountProvider
{
    Task<int> GetActiveEmployeeCountAsync(Guid tenantId);
}
