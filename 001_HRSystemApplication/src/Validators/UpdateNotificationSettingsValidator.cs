/*
 * Length-caps the SMS, reminder and quiet-hours settings and runs
 * NotificationEventTriggerValidator on each event trigger. MaximumLength lets null through, so no
 * field here is required.
 */
using FluentValidation;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Validators;

public class UpdateNotificationSettingsValidator : AbstractValidator<UpdateNotificationSettingsDto>
{
    public UpdateNotificationSettingsValidator()
    {
        _ = RuleFor(x => x.SmsApiKey)
            .MaximumLength(500);

        _ = RuleFor(x => x.SmsRegion)
            .MaximumLength(100);

        _ = RuleFor(x => x.ReminderFrequency)
            .MaximumLength(50);

        // Only the length of the quiet-hours values is checked here, with a cap of 10 characters.
        _ = RuleFor(x => x.QuietHoursFrom)
            .MaximumLength(10);

        _ = RuleFor(x => x.QuietHoursTo)
            .MaximumLength(10);

        _ = RuleForEach(x => x.EventTriggers)
            .SetValidator(new NotificationEventTriggerValidator());
    }
}
