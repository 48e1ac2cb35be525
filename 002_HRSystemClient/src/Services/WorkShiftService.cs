/*
 * Maps work-shift listing, active listing, lookup, create, update and delete onto GET, POST, PUT
 * and DELETE calls through the injected API client. Update takes its route id from the DTO itself.
 */
using HRSystem.Application.DTOs.WorkShift;

namespace HRSystem.Client.Services;

public class WorkShiftService : IWorkShiftService
{
    private readonly IApiClient _apiClient;

    public WorkShiftService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<List<WorkShiftDto>> GetAllAsync()
        => await _apiClient.GetAsync<List<WorkShiftDto>>("api/work-shifts");

    public async Task<List<WorkShiftDto>> GetActiveAsync()
        => await _apiClient.GetAsync<List<WorkShiftDto>>("api/work-shifts/active");

    public async Task<WorkShiftDto?> GetByIdAsync(Guid id)
        => await _apiClient.GetAsync<WorkShiftDto>($"api/work-shifts/{id}");

    public async Task<WorkShiftDto> CreateAsync(CreateWorkShiftDto dto)
        => await _apiClient.PostAsync<WorkShiftDto>("api/work-shifts", dto);

    public async Task<WorkShiftDto> UpdateAsync(UpdateWorkShiftDto dto)
        => await _apiClient.PutAsync<WorkShiftDto>($"api/work-shifts/{dto.Id}", dto);

    public async Task<bool> DeleteAsync(Guid id)
    {
        // Any exception from the delete is swallowed and returned as false. Callers therefore
        // learn of failure only through the result, whereas the other methods let exceptions
        // propagate.
        try { return await _apiClient.DeleteAsync($"api/work-shifts/{id}"); }
        catch { return false; }
    }
}
