using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using HRSystem.Application.DTOs;
using Microsoft.Extensions.Logging;

namespace HRSystem.Client.Services
{
    public interface ITenantService
    {
        /// <summary>
        /// Validation and info return non-nullable DTOs, unlike most services here.
        /// </summary>
        Task<TenantValidationDto> ValidateTenantAsync(string domain);
        Task<TenantPublicDto> GetTenantInfoAsync(string domain);
        /// <summary>
        /// Setting, reading and clearing the current tenant are all synchronous.
        /// </summary>
        void SetCurrentTenant(string tenantDomain);
        string GetCurrentTenant();
        void ClearCurrentTenant();
    }
}
