/*
 * Checks an update to a leave policy: Id and Name must be present and text fields are
 * length-capped. Every numeric setting must be zero or more, and the three nullable settings are
 * checked only when supplied.
 */
using FluentValidation;
using HRSystem.Application.DTOs.LeavePolicy;

namespace HRSystem.Application.Validators;

public class UpdateLeavePolicyValidator : AbstractValidator<UpdateLeavePolicyDto>
{
    public UpdateLeavePolicyValidator()
    {
        _ = RuleFor(x => x.Id)
            .NotEmpty();

        _ = RuleFor(x => x.Name)
            .NotEmpty()
            .MaximumLength(100);

        _ = RuleFor(x => x.Description)
            .MaximumLength(500);

        _ = RuleFor(x => x.AnnualEntitlement)
            .GreaterThanOrEqualTo(0);

        _ = RuleFor(x => x.MaxCarryOver)
            .GreaterThanOrEqualTo(0)
            .WithMessage("Max carry over cannot be negative")
            .When(x => x.MaxCarryOver.HasValue);

        _ = RuleFor(x => x.MinTenureMonths)
            .GreaterThanOrEqualTo(0)
            .WithMessage("Min tenure months cannot be negative")
            .When(x => x.MinTenureMonths.HasValue);

        _ = RuleFor(x => x.AccrualFrequencyMonths)
            .GreaterThanOrEqualTo(0)
            .WithMessage("Accrual frequency months cannot be negative")
            .When(x => x.AccrualFrequencyMonths.HasValue);

        _ = RuleFor(x => x.SortOrder)
            .GreaterThanOrEqualTo(0);
    }
}
