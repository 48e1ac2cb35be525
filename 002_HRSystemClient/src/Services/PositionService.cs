/*
 * Lists positions, in full or as select options, and creates, updates and deletes them. It also
 * asks the server for the next position code. Each method is one call through the shared API
 * client.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

/// <summary>
/// Positions (api/positions).
/// </summary>
public class PositionService : IPositionService
{
    private readonly IApiClient _apiClient;

    public PositionService(IApiClient apiClient) => _apiClient = apiClient;

    public Task<List<PositionSelectDto>?> GetPositionsForSelectAsync() => _apiClient.GetAsync<List<PositionSelectDto>?>("api/positions/select");

    public Task<List<PositionDto>?> GetAllPositionsAsync() => _apiClient.GetAsync<List<PositionDto>?>("api/positions");

    public Task<PositionDto?> CreatePositionAsync(CreatePositionDto dto) => _apiClient.PostAsync<PositionDto?>("api/positions", dto);

    /// <summary>
    /// The route id is taken from the DTO itself, so the body and the URL name the same position.
    /// </summary>
    public Task<PositionDto?> UpdatePositionAsync(UpdatePositionDto dto) => _apiClient.PutAsync<PositionDto?>($"api/positions/{dto.Id}", dto);

    public Task<bool> DeletePositionAsync(Guid id) => _apiClient.DeleteAsync($"api/positions/{id}");

    public Task<string?> GetNextPositionCodeAsync() => _apiClient.GetAsync<string?>("api/positions/next-code");
}
