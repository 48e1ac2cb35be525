/*
 * Reads and updates the organization's security policy as a single settings row. Both methods load
 * all rows, use the first, and add a new SecuritySettings with its default values when none
 * exists. As a result, even a read can write. Update validates its numeric ranges before touching
 * storage, copies every field from the DTO, and returns the saved values through MapToDto.
 */
using HRSystem.Application.DTOs;
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Service for managing organization security policy settings
/// </summary>
public class SecuritySettingsService : ISecuritySettingsService
{
    private readonly IRepository<SecuritySettings> _repository;
    private readonly ILogger<SecuritySettingsService> _logger;

    public SecuritySettingsService(
        IRepository<SecuritySettings> repository,
        ILogger<SecuritySettingsService> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    /// <summary>
    /// Gets the security settings. Creates default settings if none exist.
    /// </summary>
    public async Task<Result<SecuritySettingsDto>> GetAsync()
    {
        _logger.LogInformation("Getting security settings");

        try
        {
            // Only the first row returned is used; any other rows are ignored.
            var all = await _repository.GetAllAsync();
            var settings = all.FirstOrDefault();

            // Create default settings if none exist
            if (settings is null)
            {
                // Creates the row on first read, so callers always get settings back instead of a
                // not-found result.
                settings = new SecuritySettings();
                await _repository.AddAsync(settings);
            }

            return Result<SecuritySettingsDto>.Success(MapToDto(settings));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting security settings");
            throw;
        }
    }

    /// <summary>
    /// Updates the security settings.
    /// </summary>
    public async Task<Result<SecuritySettingsDto>> UpdateAsync(UpdateSecuritySettingsDto dto)
    {
        _logger.LogInformation("Updating security settings");

        // Validate inputs
        if (dto.MinimumCharLength < 1)
        {
            return Result<SecuritySettingsDto>.Failure("Minimum character length must be at least 1");
        }

        if (dto.PasswordExpiryDays < 0)
        {
            return Result<SecuritySettingsDto>.Failure("Password expiry days cannot be negative");
        }

        if (dto.MaxLoginAttempts < 1)
        {
            return Result<SecuritySettingsDto>.Failure("Max login attempts must be at least 1");
        }

        if (dto.LockoutDurationMinutes < 1)
        {
            return Result<SecuritySettingsDto>.Failure("Lockout duration minutes must be at least 1");
        }

        try
        {
            var all = await _repository.GetAllAsync();
            var settings = all.FirstOrDefault();

            // Create if none exist
            if (settings is null)
            {
                // A row created here is added first and then overwritten by the copy below in the
                // same call.
                settings = new SecuritySettings();
                await _repository.AddAsync(settings);
            }

            // Update properties
            settings.MinimumCharLength = dto.MinimumCharLength;
            settings.PasswordExpiryDays = dto.PasswordExpiryDays;
            settings.RequireUppercase = dto.RequireUppercase;
            settings.RequireLowercase = dto.RequireLowercase;
            settings.RequireNumbers = dto.RequireNumbers;
            settings.RequireSpecialChars = dto.RequireSpecialChars;
            settings.EnforceTwoFactor = dto.EnforceTwoFactor;
            settings.MaxLoginAttempts = dto.MaxLoginAttempts;
            settings.LockoutDurationMinutes = dto.LockoutDurationMinutes;
            settings.AutoLogout = dto.AutoLogout;
            // The whitelist is copied as given, with no format check.
            settings.IPWhitelist = dto.IPWhitelist;
            settings.StrictDeviceEnrollment = dto.StrictDeviceEnrollment;
            settings.AuditLogging = dto.AuditLogging;

            // Runs whether the row was just added or already existed.
            await _repository.UpdateAsync(settings);

            _logger.LogInformation("Security settings updated successfully");

            return Result<SecuritySettingsDto>.Success(MapToDto(settings));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating security settings");
            throw;
        }
    }

    /// <summary>
    /// Copies every policy field plus Id and the CreatedAt and UpdatedAt timestamps into the DTO,
    /// keeping the positional order the DTO's constructor expects.
    /// </summary>
    private static SecuritySettingsDto MapToDto(SecuritySettings s) => new(
        s.Id,
        s.MinimumCharLength,
        s.PasswordExpiryDays,
        s.RequireUppercase,
        s.RequireLowercase,
        s.RequireNumbers,
        s.RequireSpecialChars,
        s.EnforceTwoFactor,
        s.MaxLoginAttempts,
        s.LockoutDurationMinutes,
        s.AutoLogout,
        s.IPWhitelist,
        s.StrictDeviceEnrollment,
        s.AuditLogging,
        s.CreatedAt,
        s.UpdatedAt
    );
}
