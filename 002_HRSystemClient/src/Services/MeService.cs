/*
 * Fetches and saves the profile at api/me/profile via GET and PUT on the injected API client,
 * returning the deserialized profile DTO, or null when the client yields null.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public class MeService : IMeService
{
    private IApiClient apiClient;
    public MeService(IApiClient apiClient)
    {
        this.apiClient = apiClient;
    }
    public async Task<MyProfileResponseDto?> GetMyProfileAsync()
    {
        return await apiClient.GetAsync<MyProfileResponseDto>("api/me/profile");
    }

    public async Task<MyProfileResponseDto?> UpdateMyProfileAsync(UpdateMyProfileDto dto)
    {
        return await apiClient.PutAsync<MyProfileResponseDto>("api/me/profile", dto);
    }
}
