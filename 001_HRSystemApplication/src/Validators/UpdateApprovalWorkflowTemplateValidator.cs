/*
 * Validates an edited approval workflow template: a name of up to 200 characters, an optional
 * description of up to 1000, at least one entity type, and at least one step.
 */
using FluentValidation;
using HRSystem.Application.DTOs.ApprovalWorkflow;

namespace HRSystem.Application.Validators;

public class UpdateApprovalWorkflowTemplateValidator : AbstractValidator<UpdateApprovalWorkflowTemplateDto>
{
    public UpdateApprovalWorkflowTemplateValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .MaximumLength(200);

        RuleFor(x => x.Description)
            .MaximumLength(1000);

        RuleFor(x => x.ApplicableEntityTypes)
            .NotEmpty().WithMessage("At least one applicable entity type is required");

        // Each entity type must also be non-blank and at most 100 characters.
        RuleForEach(x => x.ApplicableEntityTypes)
            .NotEmpty()
            .MaximumLength(100);

        RuleFor(x => x.Steps)
            .NotEmpty().WithMessage("At least one approval step is required");

        RuleForEach(x => x.Steps).SetValidator(new CreateApprovalStepValidator()!);
    }
}
