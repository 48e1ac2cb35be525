/*
 * Validates a work shift definition: name, description, start and end times, break, grace period
 * and an optional overtime threshold.
 */
using FluentValidation;
using HRSystem.Application.DTOs.WorkShift;

namespace HRSystem.Application.Validators;

public class CreateWorkShiftValidator : AbstractValidator<CreateWorkShiftDto>
{
    public CreateWorkShiftValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .MaximumLength(100);

        RuleFor(x => x.Description)
            .MaximumLength(500);

        // NotNull rejects only null, so a midnight start is accepted.
        RuleFor(x => x.StartTime)
            .NotNull();

        // The end must be non-default and compare greater than the start, so a window like 22:00
        // to 06:00 fails.
        RuleFor(x => x.EndTime)
            .NotEmpty()
            .GreaterThan(x => x.StartTime);

        RuleFor(x => x.BreakDuration)
            .GreaterThanOrEqualTo(TimeSpan.Zero);

        RuleFor(x => x.GracePeriodMinutes)
            .GreaterThanOrEqualTo(0);

        // A null threshold skips the check; zero is allowed.
        RuleFor(x => x.OvertimeThresholdHours)
            .GreaterThanOrEqualTo(0)
            .When(x => x.OvertimeThresholdHours.HasValue)
            .WithMessage("Overtime threshold hours cannot be negative");
    }
}
