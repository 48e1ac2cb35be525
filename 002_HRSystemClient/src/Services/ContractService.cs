/*
 * Thin client for the contracts endpoints, where each method builds a route from ids and forwards
 * to IApiClient, returning its result unchanged. Only DeleteAsync and TerminateAsync catch
 * exceptions and turn any failure into false. The get, create, update and renew calls let client
 * exceptions reach the caller.
 */
using HRSystem.Application.DTOs.Contract;

namespace HRSystem.Client.Services;

public class ContractService : IContractService
{
    private IApiClient _apiClient;

    public ContractService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<ContractDto?> GetByIdAsync(Guid id)
    {
        return await _apiClient.GetAsync<ContractDto>($"api/contracts/{id}");
    }

    public async Task<List<ContractDto>> GetByEmployeeAsync(Guid employeeId)
    {
        return await _apiClient.GetAsync<List<ContractDto>>($"api/contracts/by-employee/{employeeId}");
    }

    public async Task<ContractDto?> GetCurrentByEmployeeAsync(Guid employeeId)
    {
        return await _apiClient.GetAsync<ContractDto>($"api/contracts/by-employee/{employeeId}/current");
    }

    public async Task<ContractDto> CreateAsync(CreateContractDto dto)
    {
        return await _apiClient.PostAsync<ContractDto>("api/contracts", dto);
    }

    public async Task<ContractDto> UpdateAsync(UpdateContractDto dto)
    {
        // The route id comes from the DTO itself, so dto.Id must be set.
        return await _apiClient.PutAsync<ContractDto>($"api/contracts/{dto.Id}", dto);
    }

    public async Task<bool> DeleteAsync(Guid id)
    {
        try
        {
            // Returns what the client reports. Any exception also becomes false, so a refused
            // delete and a network failure look the same.
            return await _apiClient.DeleteAsync($"api/contracts/{id}");
        }
        catch
        {
            return false;
        }
    }

    public async Task<ContractDto> RenewAsync(Guid id, CreateContractDto dto)
    {
        return await _apiClient.PostAsync<ContractDto>($"api/contracts/{id}/renew", dto);
    }

    public async Task<bool> TerminateAsync(Guid id, string reason)
    {
        try
        {
            // The reason goes in an anonymous object with a single reason property. True means
            // only that the post completed without throwing.
            await _apiClient.PostSuccessAsync($"api/contracts/{id}/terminate", new { reason });
            return true;
        }
        catch
        {
            return false;
        }
    }
}
