/*
 * Reads and replaces the notification-settings record, always working on the first row the
 * repository returns. GetAsync adds a default record with four event triggers when none exists,
 * and UpdateAsync adds a blank record in the same case before overwriting it. UpdateAsync
 * validates the trigger list before it touches the repository and returns a failed Result for bad
 * input. Repository exceptions in both methods are logged and rethrown rather than wrapped. Both
 * methods build their result with MapToDto from the entity as it stands after the change.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class NotificationSettingsService : INotificationSettingsService
{
    private readonly IRepository<NotificationSettings> _repository;
    private readonly ILogger<NotificationSettingsService> _logger;

    public NotificationSettingsService(IRepository<NotificationSettings> repository,
        ILogger<NotificationSettingsService> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    public async Task<Result<NotificationSettingsDto>> GetAsync()
    {
        _logger.LogInformation("Getting notification settings");
        try
        {
            var settings = (await _repository.GetAllAsync()).FirstOrDefault();
            if (settings == null)
            {
                // The default record is added through the repository and then mapped, so the first
                // call returns the four default triggers.
                settings = await CreateDefaultAsync();
            }

            var dto = MapToDto(settings);
            return Result<NotificationSettingsDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting notification settings");
            throw;
        }
    }

    public async Task<Result<NotificationSettingsDto>> UpdateAsync(UpdateNotificationSettingsDto dto)
    {
        _logger.LogInformation("Updating notification settings");

        // An update must carry at least one trigger, and a null list and an empty list both fail
        // before any repository call.
        if (dto.EventTriggers == null || !dto.EventTriggers.Any())
        {
            return Result<NotificationSettingsDto>.Failure("Event triggers cannot be empty");
        }

        // Any trigger with a blank or whitespace-only name rejects the whole update, so nothing is
        // applied for the valid ones either.
        foreach (var trigger in dto.EventTriggers)
        {
            if (string.IsNullOrWhiteSpace(trigger.EventName))
            {
                return Result<NotificationSettingsDto>.Failure("Event trigger name is required");
            }
        }

        try
        {
            var all = await _repository.GetAllAsync();
            var settings = all.FirstOrDefault();
            if (settings == null)
            {
                settings = new Domain.Entities.NotificationSettings();
                await _repository.AddAsync(settings);
            }

            // Every scalar setting is overwritten from the dto, so a null SmsApiKey or quiet-hours
            // value in the request replaces the stored one.
            settings.EmailEnabled = dto.EmailEnabled;
            settings.SmsEnabled = dto.SmsEnabled;
            settings.SmsApiKey = dto.SmsApiKey;
            settings.SmsRegion = dto.SmsRegion;
            settings.InAppEnabled = dto.InAppEnabled;
            settings.ReminderFrequency = dto.ReminderFrequency;
            settings.QuietHoursFrom = dto.QuietHoursFrom;
            settings.QuietHoursTo = dto.QuietHoursTo;

            // Update event triggers
            settings.EventTriggers = dto.EventTriggers.Select(et => new NotificationEventTrigger
            {
                Id = et.Id ?? Guid.NewGuid(),
                NotificationSettingsId = settings.Id,
                EventName = et.EventName,
                Description = et.Description,
                Email = et.Email,
                Sms = et.Sms,
                InApp = et.InApp
            }).ToList();

            // The trigger list above is replaced as a whole: triggers left out of the dto are
            // dropped from the entity, ids sent by the client are reused, and triggers without an
            // id get a fresh Guid.
            await _repository.UpdateAsync(settings);
            
            _logger.LogInformation("Notification settings updated successfully");
            return Result<NotificationSettingsDto>.Success(MapToDto(settings));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating notification settings");
            // Rethrown after logging, unlike the validation failures above, which return a failed
            // Result.
            throw;
        }
    }

    private async Task<NotificationSettings> CreateDefaultAsync()
    {
        var settings = new NotificationSettings
        {
            EventTriggers = DefaultEventTriggers()
        };

        await _repository.AddAsync(settings);
        return settings;
    }

    /// <summary>
    /// The default set has four triggers, each with its own Email/Sms/InApp flags. A new tenant's
    /// settings row starts with them too.
    /// </summary>
    public static List<NotificationEventTrigger> DefaultEventTriggers() => new()
    {
        new() { EventName = "Leave Submitted", Description = "PTO request initiated", Email = true, Sms = false, InApp = true },
        new() { EventName = "Leave Approved", Description = "Request confirmed by manager", Email = true, Sms = true, InApp = true },
        new() { EventName = "Payroll Processed", Description = "Monthly disbursement complete", Email = true, Sms = true, InApp = true },
        new() { EventName = "Attendance Alert", Description = "Late check-in recorded", Email = false, Sms = true, InApp = true },
    };

    /// <summary>
    /// Each trigger is copied into its DTO with its id, name, description and three channel flags.
    /// </summary>
    private static NotificationSettingsDto MapToDto(NotificationSettings s) => new(
        s.Id,
        s.EmailEnabled,
        s.SmsEnabled,
        s.SmsApiKey,
        s.SmsRegion,
        s.InAppEnabled,
        s.ReminderFrequency,
        s.QuietHoursFrom,
        s.QuietHoursTo,
        s.EventTriggers.Select(et => new NotificationEventTriggerDto(et.Id, et.EventName, et.Description, et.Email, et.Sms, et.InApp)).ToList(),
        s.CreatedAt,
        s.UpdatedAt
    );
}
