/*
 * Reads and updates security settings, and both calls return the settings DTO inside a Result.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface ISecuritySettingsService
{
    Task<Result<SecuritySettingsDto>> GetAsync();

    Task<Result<SecuritySettingsDto>> UpdateAsync(UpdateSecuritySettingsDto dto);
}
