/*
 * Validates a start-offboarding request: an employee id is required and the termination reason is
 * capped at 500 characters.
 */
using FluentValidation;
using HRSystem.Application.DTOs.Offboarding;

namespace HRSystem.Application.Validators;

public class StartOffboardingValidator : AbstractValidator<StartOffboardingDto>
{
    public StartOffboardingValidator()
    {
        RuleFor(x => x.EmployeeId)
            .NotEmpty();

        RuleFor(x => x.TerminationReason)
            .MaximumLength(500);

        // A missing template id passes; only a supplied Guid.Empty is rejected.
        RuleFor(x => x.TemplateId)
            .Must(id => id != Guid.Empty)
            .When(x => x.TemplateId.HasValue)
            .WithMessage("Template ID cannot be empty");
    }
}
