/*
 * Validates a bulk business-hours update: the list must be non-null and non-empty, and
 * UpdateBusinessHoursValidator checks each entry, reporting failures per item.
 */
using FluentValidation;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Validators;

public class UpdateAllBusinessHoursValidator : AbstractValidator<UpdateAllBusinessHoursDto>
{
    public UpdateAllBusinessHoursValidator()
    {
        RuleFor(x => x.BusinessHours)
            .NotEmpty().WithMessage("Business hours list cannot be empty");

        RuleForEach(x => x.BusinessHours).SetValidator(new UpdateBusinessHoursValidator());
    }
}
