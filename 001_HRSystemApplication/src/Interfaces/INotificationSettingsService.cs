/*
 * Declares reading and updating notification settings; neither call takes a user or id argument.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface INotificationSettingsService
{
    Task<Result<NotificationSettingsDto>> GetAsync();
    Task<Result<NotificationSettingsDto>> UpdateAsync(UpdateNotificationSettingsDto dto);
}
