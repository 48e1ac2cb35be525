/*
 * Validates a new onboarding task definition: the title is required and capped at 200 characters,
 * while the description and assigned role id are only length-checked.
 */
using FluentValidation;
using HRSystem.Application.DTOs.Onboarding;

namespace HRSystem.Application.Validators;

public class CreateTaskDefinitionValidator : AbstractValidator<CreateTaskDefinitionDto>
{
    public CreateTaskDefinitionValidator()
    {
        RuleFor(x => x.Title)
            .NotEmpty()
            .MaximumLength(200);

        RuleFor(x => x.Description)
            .MaximumLength(1000);

        RuleFor(x => x.AssignedRoleId)
            .MaximumLength(50);
    }
}
