/*
 * Maps department operations onto REST calls through IApiClient: reads use GET, creation uses
 * POST, updates and membership sync use PUT, and removal uses DELETE. No state beyond the client
 * is held, and results come back as the API's DTOs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public class DepartmentService : IDepartmentService
{
    private readonly IApiClient _apiClient;

    public DepartmentService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<List<DepartmentSelectDto>> GetDepartmentsForSelectAsync()
    {
        return await _apiClient.GetAsync<List<DepartmentSelectDto>>("api/departments/select");
    }

    public async Task<List<DepartmentDto>> GetAllDepartmentsAsync()
    {
        return await _apiClient.GetAsync<List<DepartmentDto>>("api/departments");
    }

    public async Task<DepartmentDto> GetDepartmentByIdAsync(Guid id)
    {
        return await _apiClient.GetAsync<DepartmentDto>($"api/departments/{id}");
    }

    public async Task<List<EmployeeListDto>> GetDepartmentEmployeesAsync(Guid id)
    {
        return await _apiClient.GetAsync<List<EmployeeListDto>>($"api/departments/{id}/employees");
    }

    /// <summary>
    /// Sends the full id list wrapped in SyncDepartmentMembersDto and returns the member list that
    /// the server responds with.
    /// </summary>
    public async Task<List<EmployeeListDto>> SyncDepartmentMembersAsync(Guid departmentId, IReadOnlyList<Guid> employeeIds)
    {
        var dto = new SyncDepartmentMembersDto(employeeIds);
        return await _apiClient.PutAsync<List<EmployeeListDto>>($"api/departments/{departmentId}/members", dto);
    }

    public async Task<DepartmentDto> CreateDepartmentAsync(CreateDepartmentDto dto)
    {
        return await _apiClient.PostAsync<DepartmentDto>("api/departments", dto);
    }

    public async Task<DepartmentDto> UpdateDepartmentAsync(UpdateDepartmentDto dto)
    {
        // The route id comes from dto.Id, so the DTO must carry the department's id.
        return await _apiClient.PutAsync<DepartmentDto>($"api/departments/{dto.Id}", dto);
    }

    public async Task<bool> DeleteDepartmentAsync(Guid id)
    {
        await _apiClient.DeleteAsync($"api/departments/{id}");
        // Always true once the delete completes; a failed delete can only show up as an exception
        // from DeleteAsync.
        return true;
    }
}
