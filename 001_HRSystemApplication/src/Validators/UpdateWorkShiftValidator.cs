/*
 * Holds the FluentValidation rules for an update to a work shift: required id and name, text
 * length limits, time ordering and non-negative durations.
 */
using FluentValidation;
using HRSystem.Application.DTOs.WorkShift;

namespace HRSystem.Application.Validators;

public class UpdateWorkShiftValidator : AbstractValidator<UpdateWorkShiftDto>
{
    public UpdateWorkShiftValidator()
    {
        RuleFor(x => x.Id)
            .NotEmpty().WithMessage("{PropertyName} is required");

        RuleFor(x => x.Name)
            .NotEmpty().WithMessage("{PropertyName} is required")
            .MaximumLength(100).WithMessage("{PropertyName} must not exceed {MaxLength} characters");

        RuleFor(x => x.Description)
            .MaximumLength(500).WithMessage("{PropertyName} must not exceed {MaxLength} characters");

        // NotNull rejects only null, so a midnight start is accepted.
        RuleFor(x => x.StartTime)
            .NotNull().WithMessage("{PropertyName} is required");

        // GreaterThan is strict, so an end equal to the start fails, and so does an overnight
        // shift such as 22:00 to 06:00. NotEmpty rejects a default value, so a midnight end also
        // fails.
        RuleFor(x => x.EndTime)
            .NotEmpty().WithMessage("{PropertyName} is required")
            .GreaterThan(x => x.StartTime).WithMessage("{PropertyName} must be after start time");

        // A zero break passes, and only a negative duration is rejected.
        RuleFor(x => x.BreakDuration)
            .GreaterThanOrEqualTo(TimeSpan.Zero).WithMessage("{PropertyName} cannot be negative");

        RuleFor(x => x.GracePeriodMinutes)
            .GreaterThanOrEqualTo(0).WithMessage("{PropertyName} cannot be negative");

        // The When condition skips this rule for a null threshold, so the threshold is optional
        // and only negative values fail.
        RuleFor(x => x.OvertimeThresholdHours)
            .GreaterThanOrEqualTo(0).WithMessage("Overtime threshold hours cannot be negative")
            .When(x => x.OvertimeThresholdHours.HasValue);
    }
}
