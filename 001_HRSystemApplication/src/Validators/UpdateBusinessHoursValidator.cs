/*
 * Checks one day's business hours: the day must be a defined weekday value, a working day needs
 * both times with the end later than the start, and a break is compared only when both its ends
 * are given.
 */
using FluentValidation;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Validators;

public class UpdateBusinessHoursValidator : AbstractValidator<UpdateBusinessHoursDto>
{
    public UpdateBusinessHoursValidator()
    {
        RuleFor(x => x.DayOfWeek)
            .IsInEnum();

        // A day off needs no hours; a working day needs a start before its end.
        When(x => x.IsWorkingDay, () =>
        {
            RuleFor(x => x.StartTime)
                .NotNull().WithMessage("Start time is required on a working day");

            RuleFor(x => x.EndTime)
                .NotNull().WithMessage("End time is required on a working day")
                .GreaterThan(x => x.StartTime).When(x => x.StartTime.HasValue)
                .WithMessage("End time must be after start time");
        });

        // This rule sits outside the working-day block, so it also applies to days off.
        RuleFor(x => x.BreakEndTime)
            .GreaterThan(x => x.BreakStartTime)
            .When(x => x.BreakStartTime.HasValue && x.BreakEndTime.HasValue)
            .WithMessage("Break end time must be after break start time");
    }
}
