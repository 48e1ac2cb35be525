/*
 * Declares client calls for company policies: a paged list with an optional search term and
 * PolicyStatus filter, the active list, lookup by id, and create, update and delete.
 */
using System.Net.Http.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Services;

public interface IPolicyService
{
    Task<PagedResult<PolicyListDto>?> GetAllAsync(int page = 1, int pageSize = 20,
        string? searchTerm = null, PolicyStatus? status = null);
    Task<List<PolicyListDto>?> GetActiveAsync();
    Task<PolicyDto?> GetByIdAsync(Guid policyId);
    Task<PolicyDto?> CreateAsync(CreatePolicyDto dto);
    Task<PolicyDto?> UpdateAsync(UpdatePolicyDto dto);
    Task<bool> DeleteAsync(Guid policyId);
}
