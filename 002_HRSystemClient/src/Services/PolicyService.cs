/*
 * Calls the policy endpoints through IApiClient to list, fetch, create, update and delete
 * policies. Each method awaits the client and returns its result. Only the delete catches
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Services;

/// <summary>
/// Service for policy API operations
/// </summary>
public class PolicyService : IPolicyService
{
    private IApiClient _apiClient;

    public PolicyService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<PagedResult<PolicyListDto>?> GetAllAsync(int page = 1, int pageSize = 20, string? searchTerm = null, PolicyStatus? status = null)
    {
        // Paging is always present. Search text is escaped, and the status enum is sent as its
        // number.
        var url = $"api/policies?page={page}&pageSize={pageSize}";
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            url += $"&searchTerm={Uri.EscapeDataString(searchTerm)}";
        }
        if (status.HasValue)
        {
            url += $"&status={(int)status.Value}";
        }
        
        return await _apiClient.GetAsync<PagedResult<PolicyListDto>>(url);
    }

    public async Task<List<PolicyListDto>?> GetActiveAsync()
    {
        return await _apiClient.GetAsync<List<PolicyListDto>>("api/policies/active");
    }

    public async Task<PolicyDto?> GetByIdAsync(Guid policyId)
    {
        return await _apiClient.GetAsync<PolicyDto>($"api/policies/{policyId}");
    }

    public async Task<PolicyDto?> CreateAsync(CreatePolicyDto dto)
    {
        return await _apiClient.PostAsync<PolicyDto>("api/policies", dto);
    }

    public async Task<PolicyDto?> UpdateAsync(UpdatePolicyDto dto)
    {
        // The route id comes from dto.Id, so the dto must carry the id of the policy being
        // updated.
        return await _apiClient.PutAsync<PolicyDto>($"api/policies/{dto.Id}", dto);
    }

    public async Task<bool> DeleteAsync(Guid policyId)
    {
        // Any exception from the client is caught and returned as false. Callers therefore cannot
        // tell a failed request from a plain false result.
        try
        {
            return await _apiClient.DeleteAsync($"api/policies/{policyId}");
        }
        catch
        {
            return false;
        }
    }
}
