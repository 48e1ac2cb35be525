/*
 * Checks an edited leave request: Id and both dates must be set, and the reason is capped at 500
 * characters.
 */
using FluentValidation;
using HRSystem.Application.DTOs.Leaves;

namespace HRSystem.Application.Validators;

public class UpdateLeaveRequestValidator : AbstractValidator<UpdateLeaveRequestDto>
{
    public UpdateLeaveRequestValidator()
    {
        _ = RuleFor(x => x.Id)
            .NotEmpty();

        _ = RuleFor(x => x.StartDate)
            .NotEmpty();

        _ = RuleFor(x => x.EndDate)
            .NotEmpty()
            .GreaterThanOrEqualTo(x => x.StartDate);

        _ = RuleFor(x => x.Reason)
            .MaximumLength(500);
    }
}
