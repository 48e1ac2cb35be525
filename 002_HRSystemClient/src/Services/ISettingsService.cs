/*
 * Declares paired get and update calls for company profile, security and notification settings.
 * Each update returns the same nullable DTO type as its get. A password change returns a plain
 * Task.
 */
using System.Net.Http.Json;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public interface ISettingsService
{
    Task<CompanyProfileDto?> GetGeneralSettingsAsync();

    Task<CompanyProfileDto?> UpdateGeneralSettingsAsync(UpdateCompanyProfileDto dto);

    Task<SecuritySettingsDto?> GetSecuritySettingsAsync();

    Task<SecuritySettingsDto?> UpdateSecuritySettingsAsync(UpdateSecuritySettingsDto dto);

    Task ChangeMyPasswordAsync(ChangeMyPasswordDto dto);

    Task<NotificationSettingsDto?> GetNotificationSettingsAsync();

    Task<NotificationSettingsDto?> UpdateNotificationSettingsAsync(UpdateNotificationSettingsDto dto);
}
