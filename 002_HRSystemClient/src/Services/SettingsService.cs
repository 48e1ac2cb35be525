/*
 * Wraps the settings endpoints: general, security and notification settings each have a GET and a
 * PUT under api/settings, and the password change posts to api/me/change-password. Each method
 * makes one IApiClient call. Only the password change adds data of its own, the stored refresh
 * token.
 */
using HRSystem.Application.DTOs;
using System.Net.Http.Json;

namespace HRSystem.Client.Services;

public class SettingsService : ISettingsService
{
    private readonly IApiClient _apiClient;
    private readonly ITokenStorage _tokenStorage;

    public SettingsService(
        IApiClient apiClient,
        ITokenStorage tokenStorage)
    {
        _apiClient = apiClient;
        _tokenStorage = tokenStorage;
    }

    public async Task<CompanyProfileDto?> GetGeneralSettingsAsync()
    {
        return await _apiClient.GetAsync<CompanyProfileDto>("api/settings/general");
    }

    public async Task<CompanyProfileDto?> UpdateGeneralSettingsAsync(UpdateCompanyProfileDto dto)
    {
        return await _apiClient.PutAsync<CompanyProfileDto>("api/settings/general", dto);
    }

    public async Task<SecuritySettingsDto?> GetSecuritySettingsAsync()
    {
        return await _apiClient.GetAsync<SecuritySettingsDto>("api/settings/security");
    }

    public async Task<SecuritySettingsDto?> UpdateSecuritySettingsAsync(UpdateSecuritySettingsDto dto)
    {
        return await _apiClient.PutAsync<SecuritySettingsDto>("api/settings/security", dto);
    }

    public async Task ChangeMyPasswordAsync(ChangeMyPasswordDto dto)
    {
        // The with expression copies dto and sets CurrentRefreshToken to whatever token storage
        // returns at call time, leaving the caller's object unchanged.
        var payload = dto with
        {
            CurrentRefreshToken = _tokenStorage.GetRefreshToken()
        };

        await _apiClient.PostSuccessAsync("api/me/change-password", payload);
    }

    public async Task<NotificationSettingsDto?> GetNotificationSettingsAsync()
    {
        return await _apiClient.GetAsync<NotificationSettingsDto>("api/settings/notifications");
    }

    public async Task<NotificationSettingsDto?> UpdateNotificationSettingsAsync(UpdateNotificationSettingsDto dto)
    {
        return await _apiClient.PutAsync<NotificationSettingsDto>("api/settings/notifications", dto);
    }
}
