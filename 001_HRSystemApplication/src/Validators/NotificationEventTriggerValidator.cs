/*
 * Requires an event trigger's name to be present and at most 100 characters, and caps its optional
 * description at 500.
 */
using FluentValidation;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Validators;

public class NotificationEventTriggerValidator : AbstractValidator<NotificationEventTriggerDto>
{
    public NotificationEventTriggerValidator()
    {
        _ = RuleFor(x => x.EventName)
            .NotEmpty()
            .MaximumLength(100);

        _ = RuleFor(x => x.Description)
            .MaximumLength(500);
    }
}
