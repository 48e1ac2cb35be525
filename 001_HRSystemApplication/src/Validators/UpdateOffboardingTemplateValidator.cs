/*
 * Checks an offboarding template update: it needs a name and at least one task definition. Each
 * task definition must also pass the rules used to create one.
 */
using FluentValidation;
using HRSystem.Application.DTOs.Offboarding;

namespace HRSystem.Application.Validators;

public class UpdateOffboardingTemplateValidator : AbstractValidator<UpdateOffboardingTemplateDto>
{
    public UpdateOffboardingTemplateValidator()
    {
        _ = RuleFor(x => x.Name)
            .NotEmpty()
            .MaximumLength(200);

        _ = RuleFor(x => x.Description)
            .MaximumLength(1000);

        // NotEmpty rejects both a null list and an empty one.
        _ = RuleFor(x => x.TaskDefinitions)
            .NotEmpty()
            .WithMessage("At least one task definition is required");

        // Each item's errors are reported under that item's index in the list.
        _ = RuleForEach(x => x.TaskDefinitions)
            .SetValidator(new CreateOffboardingTaskDefinitionValidator());
    }
}
