/*
 * Validates role creation input: a required name of up to 100 characters, an optional description,
 * and an optional template role id.
 */
using FluentValidation;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Validators;

public class CreateRoleValidator : AbstractValidator<CreateRoleDto>
{
    public CreateRoleValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .MaximumLength(100);

        RuleFor(x => x.Description)
            .MaximumLength(500);

        // A null id skips the check; only Guid.Empty is rejected.
        RuleFor(x => x.TemplateRoleId)
            .Must(id => id is null || id != Guid.Empty)
            .WithMessage("Template role ID cannot be empty")
            .When(x => x.TemplateRoleId.HasValue);
    }
}
