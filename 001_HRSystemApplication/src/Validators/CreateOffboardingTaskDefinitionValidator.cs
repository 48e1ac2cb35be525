using FluentValidation;
using HRSystem.Application.DTOs.Offboarding;

namespace HRSystem.Application.Validators;

/// <summary>
/// The offboarding task definition has the onboarding one's shape, so it gets the same rules as
/// <see cref="CreateTaskDefinitionValidator"/>.
/// </summary>
public class CreateOffboardingTaskDefinitionValidator : AbstractValidator<CreateTaskDefinitionDto>
{
    public CreateOffboardingTaskDefinitionValidator()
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
